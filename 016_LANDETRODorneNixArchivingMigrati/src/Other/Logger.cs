using System;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities.Extensions;

namespace LANDETRO.DorneNix.Archiving.Migration.Core.Other
{
    /// <summary>
    /// Static holder for the migration core's logger; the first access runs the static constructor
    /// below.
    /// </summary>
    internal static class Logger
    {
        public static ILogger Instance
        {
            get;
            set;
        }

        static Logger()
        {
            // Logging must be initialized from the registry configuration before a logger can be
            // requested.
            LogManager.Initialize(FMDirectory.RegistryConfigPath);
            Instance = LogManager.GetLogger("Archiving.Migration.Core");
            // A null logger fails the type initializer, so every later use of Logger throws a
            // TypeInitializationException.
            if (Instance == null)
            {
                throw new Exception("Failed to initialize logger.");
            }

        }
    }
}
