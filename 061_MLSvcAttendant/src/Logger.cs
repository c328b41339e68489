using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common;

namespace ML.Svc.Attendant
{
    internal static class Logger
    {
        /// <summary>
        /// The logging configuration is read from the registry path before the logger is taken, so
        /// the logger uses that configuration.
        /// </summary>
        static Logger()
        {
            LogManager.Initialize(FMDirectory.RegistryConfigPath);
            Instance = LogManager.GetLogger("AS.Attendant");
        }

        public static ILogger Instance { get; set; }
    }
}
