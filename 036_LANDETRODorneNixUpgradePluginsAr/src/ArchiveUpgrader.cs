namespace LANDETRO.DorneNix.Upgrade.Plugins.Archiving
{
    using System;
    using System.Data.OleDb;
    using LANDETRO.Common.Logging;
    using LANDETRO.DorneNix.Archiving.DataLayer;
    using LANDETRO.DorneNix.Archiving.Migration.Core;
    using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;
    using LANDETRO.DorneNix.Common;
    using LANDETRO.DorneNix.Common.ConnectionStrings;
    using LANDETRO.DorneNix.Common.Interfaces;
    using LANDETRO.DorneNix.Utilities.Extensions;

    /// <summary>
    /// Entry point for the archive upgrade step; picks an upgrade path from the build number passed
    /// as the second argument and reports success as a bool.
    /// </summary>
    public class ArchiveUpgrader : IUpgrade
    {
        /// <summary>
        /// Build number include in 2011 Gold Master. 
        /// </summary>
        private const int Release2011GoldBuildNumber = 20101112;

        /// <summary>
        /// Build number include in 2015 Gold Master. 
        /// </summary>
        private const int Release2015GoldBuildNumber = 20150518;

        #region Public Properties

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get
            {
                return "Upgrades the archiving DorneNix schema and connection strings.";
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return "Upgrade.DorneNixArchiving";
            }
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Upgrades this instance.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>
        /// The result of upgrade execution.
        /// </returns>
        public bool Upgrade(string[] arguments, ILogger logger)
        {
            string buildNumber = null;
            bool success = false;

            // base build number to test until we can determine the build from where the upgrade is running in the future,
            // by default, assume a fresh install or an upgrade from something prior to 2011
            int buildNumberInt = 0;
            
            // Only the second argument is read; with fewer than two arguments the build number
            // stays 0 and the code takes the fallback path that tries both upgraders.
            if (arguments.Length >= 2)
            {
                buildNumber = arguments[1];
                logger.InfoForce("Argument build number: [{0}]", buildNumber);

                if (!string.IsNullOrEmpty(buildNumber))
                {
                    // Leading and trailing '#' characters are stripped, so "#20150518#" parses as
                    // 20150518; a value that still fails to parse leaves buildNumberInt at 0.
                    buildNumber = buildNumber.Trim(new char[] { '#' });
                    int.TryParse(buildNumber, out buildNumberInt);
                }
            }

            logger.InfoForce("Parsed build number: [{0}]", buildNumberInt);

            // Thresholds are compared as yyyymmdd integers, e.g. 20160101 >= 20150518 takes the
            // newer path, while 20120301 lies between the two gold builds and takes the older
            // path.
            if (buildNumberInt >= Release2015GoldBuildNumber)
            {
                success = UpgradeBuildAfter2015ToLatest(logger);
            }
            else
            {
                if (buildNumberInt >= Release2011GoldBuildNumber)
                {
                    success = UpgradeBuildBefore2015ToLatest(logger);
                }
                else
                {
                    // Unknown or pre-2011 builds try the newer upgrader first and fall back to the
                    // older one only when it reports failure; both may run against the same
                    // installation.
                    success = UpgradeBuildAfter2015ToLatest(logger); //first try the new system then the old
                    if (!success)
                    {
                        success = UpgradeBuildBefore2015ToLatest(logger);
                    }
                }
            }

            return success;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Upgrade Build Before 2015 To Latest
        /// </summary>
        private bool UpgradeBuildBefore2015ToLatest(ILogger logger)
        {
            logger.InfoForce("Execute \"BuildBefore2015\"");
            // A new handler is created per call, but its logger is held in a static property, so
            // the last constructed handler's logger is the one all instances use.
            BuildBefore2015 handler = new BuildBefore2015(logger);
            return handler.Upgrade();
        }

        /// <summary>
        /// Upgrade Build After 2015 To Latest
        /// </summary>
        private bool UpgradeBuildAfter2015ToLatest(ILogger logger)
        {
            logger.InfoForce("Execute \"BuildAfter2015\"");
            BuildAfter2015 handler = new BuildAfter2015(logger);
            return handler.Upgrade();
        }

        #endregion
    }
}
