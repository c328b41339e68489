using LANDETRO.Common.Logging;
using System;

namespace LANDETRO.DorneNix.Archiving.DataLayer.Other
{
    static class Logger
    {
        /// <summary>
        /// Throwing in a static constructor makes every later use of Logger fail with
        /// TypeInitializationException.
        /// </summary>
        static Logger()
        {
            Instance = LANDETRO.Common.Logging.LogManager.GetLogger("Archiving.DataLayer");

            if (Instance == null)
            {
                throw new Exception("Failed to initialize logger.");
            }
        }
        /// <summary>
        /// The setter is public, so any caller can replace the logger after initialization.
        /// </summary>
        public static ILogger Instance { get; set; }
    }
}
