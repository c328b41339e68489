using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common;

namespace Plugins.WebClientCleaner
{
    internal static class Logger
    {
        static Logger()
        {
            LogManager.Initialize(FMDirectory.RegistryConfigPath);
            Instance = LogManager.GetLogger("AS.Plugins.WebClientCleaner");
        }

        public static ILogger Instance { get; set; }
    }
}
