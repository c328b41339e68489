namespace LANDETRO.DorneNix.Upgrade.Plugins.Archiving
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using LANDETRO.Common.Logging;
    using LANDETRO.DorneNix.Archiving.DataLayer;
    using LANDETRO.DorneNix.Common;
    using LANDETRO.DorneNix.Common.ConnectionStrings;

    /// <summary>
    /// Upgrade from 2016 on.
    /// </summary>
    internal class BuildAfter2015
    {
        #region internal member variables.

        /// <summary>
        /// Holds a logger to dump 
        /// </summary>
        private static ILogger Logger { get; set; }
        #endregion internal member variables.

        #region Constructor.
        /// <summary>
        /// Construction
        /// </summary>
        public BuildAfter2015(ILogger logger)
        {
            Logger = logger;
        }
        #endregion Constructor.

        #region Public Method

        /// <summary>
        /// Upgrades this instance.
        /// </summary>
        public bool Upgrade()
        {           
            try
            {
                Logger.InfoForce("Retrieving current archive settings ....");
                // Only the first SQL Server or Firebird connection is upgraded; other configured
                // connections are skipped.
                IConnectionString[] connections = DorneNixConfiguration.GetArchiveConnections(false, true);
                IConnectionString source = null;

                //attempt to locate a fallback to FM_Rules.
                foreach (IConnectionString connection in connections)
                {
                    if ((connection.DataStoreType == EnumDataStoreType.MSSQL) || (connection.DataStoreType == EnumDataStoreType.FireBird))
                    {
                        source = connection;
                        break;
                    }
                }

                //if none could be obtained fall back to the Firebird meta connection.
                if (source == null)
                {
                    // With no usable configured archive connection the Firebird meta connection is
                    // upgraded instead; if that call returns null the next line throws and the
                    // outer catch returns false.
                    source = DorneNixConfiguration.GetFirebirdMetaConnection();
                }
                
                if (source.DataStoreType == EnumDataStoreType.MSSQL)
                {
                    Logger.InfoForce("Configured archive connection is an SQL connection, schema needs to be upgraded.");
                    Logger.InfoForce("ConnectionDetails: URL: [{0}] Database: [{1}]", source.URI, source.Database);

                    this.StopAttendant();

                    try
                    {
                        this.SQLUpgrade(source);
                    }
                    finally
                    {
                        // Runs even when the migration tool fails to start, so the archiver plugin
                        // and service are always brought back.
                        this.StartAttendant();
                    }
                }

                else if (source.DataStoreType == EnumDataStoreType.FireBird)
                {
                    Logger.InfoForce("Configured archive connection is a Firebird connection, schema needs to be upgraded.");
                    Logger.InfoForce("ConnectionDetails: URL: [{0}]", source.URI);

                    this.StopAttendant();

                    try
                    {
                        this.FirebirdUpgrade(source);
                    }
                    finally
                    {
                        this.StartAttendant();
                    }
                }
                else
                {
                    Logger.InfoForce("Error: invalid connection type, upgrade not supported.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error::Exception:", ex);
                return false;
            }

            return true;
        }
        #endregion Public Method

        #region Private Methods
        /// <summary>
        /// Stops the attendant.
        /// </summary>
        private void StopAttendant()
        {
            Logger.InfoForce("Stopping ATTENDENT ...");
            DorneNixServiceController.StopService(EnumDorneNixServices.FM_ATTENDENT);
            Logger.InfoForce("Changing PLUGIN 'Plugins.Archiver.dll' STATE to FALSE ...");
            DorneNixPluginAttendantController.ChangePluginState("Plugins.Archiver.dll", false);
        }

        /// <summary>
        /// Attendant is restarted
        /// </summary>
        private void StartAttendant()
        {
            Logger.InfoForce("Changing PLUGIN 'Plugins.Archiver.dll' STATE to TRUE ...");
            DorneNixPluginAttendantController.ChangePluginState("Plugins.Archiver.dll", true);
            Logger.InfoForce("Restart ATTENDENT...");
            DorneNixServiceController.RestartService(EnumDorneNixServices.FM_ATTENDENT);
        }

        /// <summary>
        /// Executes an Access to SQL upgrade.
        /// </summary>
        private void SQLUpgrade(IConnectionString source)
        {
            Logger.InfoForce("Starting SQLUPGRADE ...");
            // Unlike the older path, the password is not decrypted here, so the connection string
            // is passed as stored.
            this.StartMigrationToolProcess(string.Format("SCHEMA_UPGRADE 2 {0}", QuoteArgument(source.ConnectionString)));
            Logger.InfoForce("SQLUPGRADE READY!!!. ");
        }        

        /// <summary>
        /// Run Firebird upgrade
        /// </summary>
        private void FirebirdUpgrade(IConnectionString source)
        {
            Logger.InfoForce("Starting Firebird Upgrade ...");
            // Mode 1 of the migration tool upgrades a Firebird schema, mode 2 an SQL Server one.
            this.StartMigrationToolProcess(string.Format("SCHEMA_UPGRADE 1 {0}", QuoteArgument(source.ConnectionString)));
            Logger.InfoForce("Firebird Upgrade READY!!!. ");
        }

        /// <summary>
        /// Quotes a value as a single command line argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;

            foreach (char character in value ?? string.Empty)
            {
                if (character == '\\')
                {
                    backslashes++;
                    continue;
                }

                builder.Append('\\', character == '"' ? (backslashes * 2) + 1 : backslashes);
                builder.Append(character);
                backslashes = 0;
            }

            builder.Append('\\', backslashes * 2);
            return builder.Append('"').ToString();
        }

        /// <summary>
        /// Start Migration Tool Process.
        /// </summary>
        private void StartMigrationToolProcess(string arguments)
        {
            try
            {
                Logger.InfoForce("Starting Migration tool ...");
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = FMDirectory.GetRootDirectory() + @"Archiving.Migration.UI.WpfApp.exe";
                startInfo.Arguments = arguments;

                Logger.InfoForce("Waiting for Migration tool to finish ...");
                // A non-zero exit code from the tool is treated as a failed upgrade.
                Process process = Process.Start(startInfo);
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format("Migration tool exited with code {0}.", process.ExitCode));
                }
                Logger.InfoForce("Migration tool ready.");
            }
            catch (Exception)
            {
                Logger.InfoForce("StartUpgradeProcess::Exception: failed so start upgrade process.");
                throw;
            }
        }
        #endregion Private Methods
    }
}
