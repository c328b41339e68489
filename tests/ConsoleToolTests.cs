using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Runs FCAdmin.exe (019 with 052) and PSExec.exe (042) as a user would, with a Mono registry of
    /// their own (MONO_REGISTRY_PATH; without an Exchange 2010 key they take the Exchange 2007 path),
    /// and reads the PowerShell lines that the System.Management.Automation stand-in recorded
    /// (POWERSHELL_STANDIN_LOG). An exit code of -1 reaches the caller as 255.
    /// </summary>
    public class ConsoleToolTests : IDisposable
    {
        /// <summary>
        /// xUnit creates an instance per test, so each test gets its own registry and command log.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "consoletools-" + Guid.NewGuid().ToString("N"));

        public ConsoleToolTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "registry"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FCAdminCreatesTheConnectorThenSetsItsDropFolder()
        {
            // The comma-separated address spaces become a list of quoted values.
            Assert.Equal(0, Run("FCAdmin.exe", "-c", "-name", "X", "-addressspaces", "a.com, b.com", "-dropfolderpath", "/tmp/drop"));
            Assert.Equal(new[]
            {
                "new-foreignConnector -AddressSpaces 'a.com','b.com' -Name 'X'",
                "set-foreignConnector -Identity 'X' -DropDirectory '/tmp/drop'"
            }, Recorded());
        }

        [Fact]
        public void FCAdminUpdatesEnablesAndDeletesAConnector()
        {
            // PowerShell single quotes are escaped by doubling, so O'Neil is recorded as
            // 'O''Neil'.
            Run("FCAdmin.exe", "-c", "-name", "O'Neil", "-addressspaces", "a.com", "-dropfolderpath", "/tmp/drop");
            Assert.Equal(0, Run("FCAdmin.exe", "-u", "-name", "O'Neil", "-addressspaces", "c.com", "-dropfolderpath", "/tmp/out"));
            Assert.Equal(0, Run("FCAdmin.exe", "-e", "-name", "O'Neil", "-enable", "false"));
            Assert.Equal(0, Run("FCAdmin.exe", "-d", "-name", "O'Neil"));
            Assert.Equal(new[]
            {
                "set-foreignConnector -Identity 'O''Neil' -DropDirectory '/tmp/out' -AddressSpaces 'c.com'",
                "set-foreignConnector -Enabled:$false -Identity 'O''Neil' -Confirm:$false -force:$true",
                "remove-foreignConnector -Identity 'O''Neil' -Confirm:$false"
            }, Recorded().Skip(2));
        }

        [Fact]
        public void FCAdminUpdateOfAnUnknownConnectorReturns2()
        {
            // The set command still runs for an unknown connector; the tool then exits with 2.
            Assert.Equal(2, Run("FCAdmin.exe", "-u", "-name", "Missing", "-addressspaces", "a.com", "-dropfolderpath", "/tmp/drop"));
            Assert.Equal(new[] { "set-foreignConnector -Identity 'Missing' -DropDirectory '/tmp/drop' -AddressSpaces 'a.com'" }, Recorded());
        }

        [Fact]
        public void FCAdminEnableOrDeleteOfAnUnknownConnectorFails()
        {
            // The tool's -1 is seen by the caller as 255.
            Assert.Equal(255, Run("FCAdmin.exe", "-e", "-name", "Missing", "-enable", "true"));
            Assert.Equal(255, Run("FCAdmin.exe", "-d", "-name", "Missing"));
        }

        [Fact]
        public void FCAdminWithoutArgumentsOrNameRunsNothing()
        {
            Assert.Equal(0, Run("FCAdmin.exe"));
            Assert.Equal(255, Run("FCAdmin.exe", "-c", "-addressspaces", "a.com"));
            Assert.Equal(255, Run("FCAdmin.exe", "-x", "-name", "X"));
            Assert.Empty(Recorded());
        }

        [Fact]
        public void FCAdminOnExchange2010NeedsActiveDirectory()
        {
            // The v14 key sends the tool down the Exchange 2010 path, which fails without Active
            // Directory before any command is recorded.
            Directory.CreateDirectory(Path.Combine(folder, "registry", "LocalMachine", "software", "microsoft", "exchangeserver", "v14"));
            Assert.Equal(255, Run("FCAdmin.exe", "-c", "-name", "X", "-addressspaces", "a.com", "-dropfolderpath", "/tmp/drop"));
            Assert.Empty(Recorded());
        }

        [Fact]
        public void PSExecQuotesTheValues()
        {
            Assert.Equal(0, Run("PSExec.exe", "Get-Mailbox", "-Identity", "a b"));
            // An argument that begins with a comma is passed on unquoted, as the recorded line
            // shows.
            Assert.Equal(0, Run("PSExec.exe", "Set-Mailbox", "-Identity", "O'Neil", "-EmailAddresses", "a@b.com", ",c@d.com"));
            Assert.Equal(new[]
            {
                "Get-Mailbox -Identity 'a b'",
                "Set-Mailbox -Identity 'O''Neil' -EmailAddresses 'a@b.com' ,c@d.com"
            }, Recorded());
        }

        [Fact]
        public void PSExecWithoutArgumentsOrWithAnEmptyOneRunsNothing()
        {
            Assert.Equal(255, Run("PSExec.exe"));
            Assert.Equal(255, Run("PSExec.exe", "Get-Mailbox", ""));
            Assert.Empty(Recorded());
        }

        private int Run(string program, params string[] args)
        {
            // Each argument is wrapped in double quotes, so a value with spaces arrives as one
            // argument.
            string arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\""
                + string.Concat(args.Select(a => " \"" + a + "\""));
            ProcessStartInfo info = new ProcessStartInfo("mono", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["POWERSHELL_STANDIN_LOG"] = Path.Combine(folder, "powershell-commands.log");
            using (Process process = Process.Start(info))
            {
                // Standard error is drained before waiting, so a full pipe cannot block the child
                // process.
                process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(60000), program + " ends");
                return process.ExitCode;
            }
        }

        private string[] Recorded()
        {
            string log = Path.Combine(folder, "powershell-commands.log");
            // When nothing ran, there is no log file, which reads as no lines.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }
    }
}
