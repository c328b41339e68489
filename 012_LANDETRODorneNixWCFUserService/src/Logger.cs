using System;
using LANDETRO.Common.Logging;

namespace LANDETRO.DorneNix.WCF.User.Service
{
    /// <summary>
    /// Provides central logger
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Gets or sets the singleton instance of the common logger
        /// </summary>
        public static ILogger Instance { get; set; }
        static Logger()
        {
            string loggerName = "AS.Plugins.WCF.User.Service";
            Instance = LogManager.GetLogger(loggerName);
            // If the log manager returns no logger, type initialization fails, and every later use
            // of Logger throws TypeInitializationException.
            if (Instance == null)
            {
                throw new NullReferenceException(String.Format("Failed to initialize logger {0}", loggerName));
            }
        }   
    }
}
