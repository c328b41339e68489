using LANDETRO.Common.Logging;
using System;

namespace LANDETRO.DorneNix.WCF.ReportScheduler.Service
{
    internal static class Logger
    {
        /// <summary>
        /// Runs once, before the first use of Instance. If it throws, the type fails to initialise
        /// and every later log call fails too.
        /// </summary>
        static Logger()
        {
            string serverName = "AS.Plugins.WCF.ReportScheduler";

            Instance = LogManager.GetLogger(serverName);

            if (Instance == null)
            {
                throw new NullReferenceException(String.Format("Failed to initialize logger {0}", serverName));
            }
        }

        public static ILogger Instance { get; set; }
    }
}
