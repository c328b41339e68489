// Stand-in, not the real PowerShell: System.Management.Automation (Windows PowerShell 5 with the
// Exchange management shell) cannot run here, so no command is run. Every Invoke appends the command
// it was asked to run, as one PowerShell line, to a record file and returns an empty result:
//   the file named by the environment variable POWERSHELL_STANDIN_LOG, else
//   <temp>/powershell-commands.log (Path.GetTempPath(), /tmp/ here).
// A line is the script as given (AddScript), or the command name followed by "-Name value" for each
// parameter: strings in single quotes (a quote doubled), lists joined by ',', $null, and a true or
// false value joined to its name ("-Confirm:$false", which also suits switch parameters);
// the commands of one pipeline are joined by " | ".
// Exchange's foreign connectors, the only objects the tools make, are kept by that record: a
// set-/remove-ForeignConnector whose -Identity names a connector that no earlier
// new-ForeignConnector -Name made (or that a remove-ForeignConnector took away since) writes
// Exchange's ManagementObjectNotFoundException error record to the error stream, as Exchange does.
// Every other command succeeds with no output.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;

namespace System.Management.Automation
{
    /// <summary>
    /// Writes the commands into the record file and answers them as described at the top of this file.
    /// </summary>
    internal static class CommandRecord
    {
        private static readonly Regex NewConnector = new Regex(
            @"^new-ForeignConnector\b.*\s-Name\s+'((?:[^']|'')*)'", RegexOptions.IgnoreCase);

        private static readonly Regex NamedConnector = new Regex(
            @"^(set|remove)-ForeignConnector\b.*\s-Identity\s+'((?:[^']|'')*)'", RegexOptions.IgnoreCase);

        /// <summary>
        /// The record file.
        /// </summary>
        internal static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("POWERSHELL_STANDIN_LOG");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "powershell-commands.log") : path;
            }
        }

        /// <summary>
        /// Records the commands of one pipeline; returns its error records and an empty output.
        /// </summary>
        internal static Collection<PSObject> Invoke(IEnumerable<Command> commands, ICollection<ErrorRecord> errors)
        {
            string line = string.Join(" | ", commands.Select(Format));
            string path = FilePath;
            HashSet<string> connectors = Connectors(path);
            Match named = NamedConnector.Match(line);
            if (named.Success && !connectors.Contains(Unquote(named.Groups[2].Value)))
            {
                string identity = Unquote(named.Groups[2].Value);
                errors.Add(new ErrorRecord(new Microsoft.Exchange.Configuration.Tasks.ManagementObjectNotFoundException(
                    "The operation couldn't be performed because object '" + identity + "' couldn't be found."),
                    line.Substring(0, line.IndexOf(' ')), identity));
            }
            File.AppendAllText(path, line + Environment.NewLine);
            return new Collection<PSObject>();
        }

        private static HashSet<string> Connectors(string path)
        {
            HashSet<string> connectors = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    Match made = NewConnector.Match(line);
                    Match named = NamedConnector.Match(line);
                    if (made.Success)
                    {
                        connectors.Add(Unquote(made.Groups[1].Value));
                    }
                    else if (named.Success && named.Groups[1].Value.Equals("remove", StringComparison.OrdinalIgnoreCase))
                    {
                        connectors.Remove(Unquote(named.Groups[2].Value));
                    }
                }
            }
            return connectors;
        }

        private static string Unquote(string value)
        {
            return value.Replace("''", "'");
        }

        private static string Format(Command command)
        {
            if (command.IsScript)
            {
                return command.CommandText.Trim();
            }
            return command.CommandText + string.Concat(command.Parameters.Select(
                p => " -" + p.Name + (p.Value is bool ? ":" : " ") + FormatValue(p.Value)));
        }

        private static string FormatValue(object value)
        {
            if (value == null)
            {
                return "$null";
            }
            if (value is bool)
            {
                return (bool)value ? "$true" : "$false";
            }
            if (value is string)
            {
                return "'" + ((string)value).Replace("'", "''") + "'";
            }
            if (value is Collections.IEnumerable)
            {
                return string.Join(",", ((Collections.IEnumerable)value).Cast<object>().Select(FormatValue));
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace Microsoft.Exchange.Configuration.Tasks
{
    /// <summary>
    /// Stand-in for Exchange's error when the object that a command names does not exist.
    /// </summary>
    internal class ManagementObjectNotFoundException : System.Exception
    {
        internal ManagementObjectNotFoundException(string message) : base(message)
        {
        }
    }
}
