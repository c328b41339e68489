using System;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common.Interfaces;
using LANDETRO.DorneNix.Upgrade.Plugins.Archiving;
using LANDETRO.DorneNix.Upgrade.Plugins.UserManagement;

namespace LANDETRO.DorneNix.Upgrade.Main
{
    /// <summary>
    /// Console entry point for the upgrade step; the process exit code is one of the
    /// UPGRADE_RET_CODE values, so the caller can tell success, internal error and invalid
    /// arguments apart.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // With no arguments there is no upgrade name to dispatch on, so exit before any
            // logging or upgrader is created.
            if (args.Length <= 0)
            {
                Console.WriteLine("Error: invalid arguments.");
                return (int)UPGRADE_RET_CODE.INVALID_ARGUMENTS;
            }

            int ret = (int)UPGRADE_RET_CODE.SUCCESS;
            // The match is exact and case-sensitive; any other spelling falls through to the
            // not-supported branch.
            if (String.Compare(args[0], "Upgrade.DorneNixArchiving") == 0)
            {   // Require Archive settings upgrade?
                Console.WriteLine("Upgrading Archive settings ... ");
                IUpgrade upgrader = new ArchiveUpgrader();
                ret = DoUpgrade(args, upgrader);
            }
            else if (String.Compare(args[0], "Upgrade.UserManagement") == 0)
            {   // Require User LDAP settings upgrade?
                Console.WriteLine("Upgrading User Management ... ");
                IUpgrade upgrader = new UserUpgrader();
                ret = DoUpgrade(args, upgrader);
            }
            else
            { // Not support
                Console.WriteLine("Error: not supported.");
                return (int)UPGRADE_RET_CODE.INVALID_ARGUMENTS;
            }

            // Only INTERNAL_ERROR prints "Failed."; every other code returned by DoUpgrade prints
            // "Success."
            if (ret == (int)UPGRADE_RET_CODE.INTERNAL_ERROR)
                Console.WriteLine("Failed.");
            else
                Console.WriteLine("Success.");

            return ret;
        }

        /// <summary>
        /// Perform upgrade
        /// </summary>
        /// <param name="args">Command Line Args</param>
        /// <param name="upgrader">Upgrader object</param>
        private static int DoUpgrade(string[] args, IUpgrade upgrader)
        {
            // The logger name is built from upgrader.Name, so each upgrader logs under its own
            // name.
            ILogger logger = LogManager.GetLogger(String.Format("DorneNix.2015.{0}",upgrader.Name));

            logger.InfoForce("=========================================================================");
            logger.InfoForce("------------->{0} - {1}", upgrader.Name, upgrader.Description);

            // The full argument array, including args[0], is passed on to the upgrader.
            bool result = upgrader.Upgrade(args, logger);


            logger.InfoForce("<-------------{0} - {1}", upgrader.Name, result == true? "SUCCESS" : "FAIL");
            logger.InfoForce("=========================================================================");

            if (!result)
                return (int)UPGRADE_RET_CODE.INTERNAL_ERROR;

            return (int)UPGRADE_RET_CODE.SUCCESS;
        }

    }
}
