using System;
using System.Collections.Generic;
using System.Reflection;
using LANDETRO.Common.Logging;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Records what reaches a logger registered with LogManager.
    /// </summary>
    public class RecordingLogger : ILoggerBase
    {
        /// <summary>
        /// Each line starts with the name of the level that received it.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        public readonly string Category;

        public RecordingLogger(string category) { Category = category; }

        public void Info(string format, params object[] args) { Lines.Add("Info " + string.Format(format, args)); }
        public void InfoForce(string format, params object[] args) { Lines.Add("InfoForce " + string.Format(format, args)); }
        public void Error(string format, params object[] args) { Lines.Add("Error " + string.Format(format, args)); }
        public void Warn(string format, params object[] args) { Lines.Add("Warn " + string.Format(format, args)); }
        public void Debug(string format, params object[] args) { Lines.Add("Debug " + string.Format(format, args)); }
        public void Fatal(string message) { Lines.Add("Fatal " + message); }
        public void Fatal(string format, params object[] args) { Lines.Add("Fatal " + string.Format(format, args)); }
    }

    /// <summary>
    /// Tests in one xUnit collection never run in parallel; these share LogManager's static
    /// factory.
    /// </summary>
    [Collection("LogManager")]
    public class LoggingTests : IDisposable
    {
        readonly Dictionary<string, RecordingLogger> _loggers = new Dictionary<string, RecordingLogger>();

        public LoggingTests()
        {
            // The cast selects the ILoggerBase overload of RegisterLoggerFactory.
            LogManager.RegisterLoggerFactory((Func<string, ILoggerBase>)Record);
        }

        ILoggerBase Record(string category)
        {
            RecordingLogger logger;
            if (!_loggers.TryGetValue(category, out logger))
            {
                // One recorder per category, so loggers with the same name share one list.
                _loggers[category] = logger = new RecordingLogger(category);
            }
            return logger;
        }

        public void Dispose()
        {
            // The cast selects the overload that receives null.
            LogManager.RegisterLoggerFactory((Func<string, ILogger>)null);
        }

        [Fact]
        public void RegisteredFactoryReceivesTheCallsOfALoggerTakenBeforeIt()
        {
            // The logger is taken while no factory is registered; its calls must still reach the
            // factory registered afterwards.
            LogManager.RegisterLoggerFactory((Func<string, ILogger>)null);
            ILogger logger = LogManager.GetLogger("Archiver");
            LogManager.RegisterLoggerFactory((Func<string, ILoggerBase>)Record);

            logger.InfoFormat("stored {0} faxes", 3);
            logger.Error("failed", new InvalidOperationException("disk full"));
            logger.Fatal("stop {0}", "now");

            Assert.Equal(new[] { "Info stored 3 faxes", "Error failed System.InvalidOperationException: disk full", "Fatal stop now" },
                _loggers["Archiver"].Lines);
        }

        [Fact]
        public void ExceptionOverloadsReachTheBaseLoggerAsOneLine()
        {
            ILogger logger = LogManager.GetLogger("WSAPI");

            logger.Error("send failed", new InvalidOperationException("queue"));
            logger.Fatal("host", new InvalidOperationException("down"));
            // DebugForce is expected to arrive at the base logger as InfoForce.
            logger.DebugForce("paging {0}", 50);
            // Braces in messages and exception text must come through literally, even though the
            // recorder runs string.Format on whatever arrives as the format.
            logger.Error(new FormatException("bad {0"));
            logger.Error("value {x}", new FormatException("bad }"));

            var lines = _loggers["WSAPI"].Lines;
            Assert.StartsWith("Error send failed System.InvalidOperationException: queue", lines[0]);
            Assert.StartsWith("Fatal host System.InvalidOperationException: down", lines[1]);
            Assert.Equal("InfoForce paging 50", lines[2]);
            Assert.StartsWith("Error System.FormatException: bad {0", lines[3]);
            Assert.StartsWith("Error value {x} System.FormatException: bad }", lines[4]);
        }

        [Fact]
        public void PrintImgStopsAtAnImageThatIsNotThere()
        {
            // Main is private and static, so it is found by reflection; the print_img assembly
            // must load from the test's folder.
            MethodInfo main = Assembly.Load("print_img").GetType("print_img.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            // The two arguments appear in the log joined by a space.
            main.Invoke(null, new object[] { new[] { "/no/such", "file.png" } });

            Assert.Equal(new[] { "Info Printing: /no/such file.png", "Error /no/such file.png path does not exists!" },
                _loggers["print_img"].Lines);
        }
    }
}
