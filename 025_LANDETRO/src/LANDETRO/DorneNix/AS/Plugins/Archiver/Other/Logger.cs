using System;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver.Other
{
    static class Logger
    {
        #region Properties

        public static ILogger Instance { get; set; }
        public static ILogger ArchiveLogger { get; set; }
        public static ILogger Connection { get; set; }

        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// This runs on first use of any property. Any null logger throws here, and that surfaces
        /// as a TypeInitializationException.
        /// </summary>
        static Logger() {
            LogManager.Initialize(FMDirectory.RegistryConfigPath);

            Instance = LogManager.GetLogger("AS.Plugins.Archiving.Processing");
            ArchiveLogger = LogManager.GetLogger("AS.Plugins.Archiving.ArchiveAudit");
            Connection = LogManager.GetLogger("AS.Plugins.Archiving.Connection");

            if (Instance == null || ArchiveLogger == null || Connection == null)
                throw new Exception("Failed to initialize logger.");

        }

        #endregion
    }
}
