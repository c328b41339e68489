using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Plugins.Mailer.Base;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Runs the attendant (FMAttendant.exe) as a user would: from a root folder of its own, with a
    /// Mono registry of its own (MONO_REGISTRY_PATH) whose PATH names that root, stopped by SIGTERM.
    /// Its log lines reach the console through the ConsoleTraceListener of FMAttendant.exe.config.
    /// </summary>
    public class AttendantTests : IDisposable
    {
        /// <summary>
        /// {0} is "true" or "false", the value of Enabled.
        /// </summary>
        private const string CleanerEntry = "<Plugin Enabled=\"{0}\"><Path>Plugins.WebClientCleaner.dll</Path></Plugin>";

        private const string MailerEntry = "<Plugin Enabled=\"true\"><Path>LANDETRO.DorneNix.Plugins.Mailer.dll</Path>"
            + "<Service>LANDETRO.DorneNix.Plugins.Mailer.MailerService</Service>"
            + "<Contract>LANDETRO.DorneNix.Plugins.Mailer.Base.IMailer</Contract><Name>Mailer</Name><Port>{0}</Port></Plugin>";

        private readonly StringBuilder output = new StringBuilder();

        private string root;

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void CleanerStartsFromTheHostAndDeletesTheOldFileAtOnce()
        {
            root = MakeRoot(string.Format(CleanerEntry, "true"));
            string temp = MakeTempFolder(root);

            Process host = StartHost(root);
            // Waits up to the default 10 s.
            bool deleted = WaitFor(() => !File.Exists(Path.Combine(temp, "old.txt")));
            // Sampled before StopHost, since stopping ends the process.
            bool running = !host.HasExited;
            string log = StopHost(host);

            Assert.True(deleted, "the file older than 24 hours is deleted");
            Assert.True(File.Exists(Path.Combine(temp, "new.txt")), "the new file stays");
            Assert.True(running, "the host runs until it is stopped");
            Assert.Contains("AS.Plugins.WebClientCleaner (Plugins.WebClientCleaner.dll) started", log);
            Assert.Contains("Attendant::Stop: AS.Plugins.WebClientCleaner", log);
            Assert.Contains("Attendant stopped.", log);
            Assert.Equal(0, host.ExitCode);
        }

        [Fact]
        public void DisabledEntryIsNotLoaded()
        {
            root = MakeRoot(string.Format(CleanerEntry, "false"));
            string temp = MakeTempFolder(root);

            Process host = StartHost(root);
            // A fixed pause, because a disabled cleaner gives nothing to wait for.
            Thread.Sleep(3000);
            string log = StopHost(host);

            Assert.True(File.Exists(Path.Combine(temp, "old.txt")), "no cleaner ran");
            Assert.Contains("Plugins.WebClientCleaner.dll is disabled", log);
            Assert.Equal(0, host.ExitCode);
        }

        [Fact]
        public void MissingTempFolderFailsTheCleanerAndTheHostPublishesTheMailer()
        {
            int port = FreePort();
            root = MakeRoot(string.Format(CleanerEntry, "true") + string.Format(MailerEntry, port));

            Process host = StartHost(root);
            string log;
            try
            {
                // The probe domain uses the same setup so that the test assembly loads in it.
                // Unloading the domain drops the root set inside it.
                AppDomain domain = AppDomain.CreateDomain("MailerProbe", null, AppDomain.CurrentDomain.SetupInformation);
                MailerProbe probe = (MailerProbe)domain.CreateInstanceAndUnwrap(typeof(MailerProbe).Assembly.FullName, typeof(MailerProbe).FullName);
                probe.Alive(root);
                AppDomain.Unload(domain);
                Assert.False(host.HasExited);
            }
            finally
            {
                log = StopHost(host);
            }

            Assert.Contains("AS.Plugins.WebClientCleaner (Plugins.WebClientCleaner.dll) failed to initialize", log);
            Assert.Contains("Mailer (LANDETRO.DorneNix.Plugins.Mailer.dll) published", log);
            Assert.Equal(0, host.ExitCode);
        }

        /// <summary>
        /// Calls Alive through WCFClient, which finds the service in the root's asettings.xml; runs in
        /// an AppDomain of its own so that FMDirectory's root is set for this call only.
        /// </summary>
        public class MailerProbe : MarshalByRefObject
        {
            public void Alive(string root)
            {
                // Sets FMDirectory's cached root in the probe domain only, so WCFClient reads this
                // root's asettings.xml.
                typeof(FMDirectory).GetField("s_cachedpath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, root);
                using (var client = new WCFClient<IMailer, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    client.Client.Alive();
                }
            }
        }

        private static string MakeRoot(string entries)
        {
            // Ends with a separator because callers append file names with +.
            string root = Path.Combine(Path.GetTempPath(), "attendant-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                // Only binaries and configs are copied; asettings.xml and the registry are written
                // fresh for each root.
                if (file.EndsWith(".dll") || file.EndsWith(".exe") || file.EndsWith(".exe.config"))
                {
                    File.Copy(file, root + Path.GetFileName(file));
                }
            }

            File.WriteAllText(root + "asettings.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Plugins>" + entries + "</Plugins>");

            // A Mono file registry key under LocalMachine; its PATH value names the root the
            // attendant runs from.
            string key = Path.Combine(root, "registry", "LocalMachine", "software", "landetro fax & voice", "dornenix");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"PATH\" type=\"string\">" + root + "</value></values>");
            return root;
        }

        private static string MakeTempFolder(string root)
        {
            string temp = Path.Combine(root, "WebUI", "temp");
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, "new.txt"), "new");
            string old = Path.Combine(temp, "old.txt");
            File.WriteAllText(old, "old");
            // Mono on Linux reports the older of the change and write times as the creation time.
            File.SetCreationTime(old, DateTime.Now.AddDays(-3));
            // Both times are set back three days, since Mono reports the older of the two as the
            // creation time.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-3));
            return temp;
        }

        private Process StartHost(string root)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + root + "FMAttendant.exe\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = root + "registry";
            // Makes Mono resolve paths without regard to case or backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process host = new Process();
            host.StartInfo = info;
            // Output arrives on another thread, hence the lock. The final callback carries null
            // and adds an empty line.
            host.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
            host.Start();
            host.BeginOutputReadLine();
            Assert.True(WaitFor(() => { lock (output) { return output.ToString().Contains("Attendant started"); } }), "the host starts");
            return host;
        }

        private string StopHost(Process host)
        {
            // Stops the host with SIGTERM, as a user would, then allows it 30 s to exit.
            Process.Start("kill", "-TERM " + host.Id).WaitForExit();
            if (!host.WaitForExit(30000))
            {
                host.Kill();
                Assert.Fail("the host did not stop on SIGTERM");
            }

            // The parameterless WaitForExit also waits for redirected output to drain, so the
            // returned log is complete.
            host.WaitForExit();
            return output.ToString();
        }

        /// <summary>
        /// Whether the condition holds within the given tenths of a second (10 s unless told).
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int tenths = 100)
        {
            // The condition is checked once more after the loop, so success on the last tenth
            // counts. The total wait is tenths × 100 ms, e.g. 300 → 30 s.
            for (int i = 0; i < tenths && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            return condition();
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is released again before use.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
