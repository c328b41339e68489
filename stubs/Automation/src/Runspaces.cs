// Stand-in, not the real PowerShell: the members of System.Management.Automation.Runspaces that 042
// (PSExec) and 052 (ForeignConnector) call, nothing more. Commands are recorded, not run (see
// CommandRecord.cs); no snap-in is loaded and no remote shell is reached.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// How a remote connection authenticates.
    /// </summary>
    public enum AuthenticationMechanism
    {
        Default = 0,
        Kerberos = 6
    }

    /// <summary>
    /// Where a remote runspace connects.
    /// </summary>
    public abstract class RunspaceConnectionInfo
    {
        /// <summary>
        /// How the connection authenticates.
        /// </summary>
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
    }

    /// <summary>
    /// A WS-Management connection to a remote shell.
    /// </summary>
    public sealed class WSManConnectionInfo : RunspaceConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
        }
    }

    /// <summary>
    /// The snap-ins of a local runspace.
    /// </summary>
    public abstract class RunspaceConfiguration
    {
        /// <summary>
        /// A configuration without snap-ins.
        /// </summary>
        public static RunspaceConfiguration Create()
        {
            return new StandInConfiguration();
        }

        /// <summary>
        /// Adds a snap-in; the stand-in takes every name, so <paramref name="warning"/> is null.
        /// </summary>
        public void AddPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
        }

        private sealed class StandInConfiguration : RunspaceConfiguration
        {
        }
    }

    /// <summary>
    /// Makes runspaces.
    /// </summary>
    public static class RunspaceFactory
    {
        /// <summary>
        /// A local runspace with the given snap-ins.
        /// </summary>
        public static Runspace CreateRunspace(RunspaceConfiguration runspaceConfiguration)
        {
            return new Runspace();
        }

        /// <summary>
        /// A runspace of a remote shell.
        /// </summary>
        public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo)
        {
            return new Runspace();
        }
    }

    /// <summary>
    /// Where pipelines run.
    /// </summary>
    public class Runspace : IDisposable
    {
        internal Runspace()
        {
        }

        /// <summary>
        /// Opens the runspace.
        /// </summary>
        public void Open()
        {
        }

        /// <summary>
        /// A new, empty pipeline.
        /// </summary>
        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Commands run together, once.
    /// </summary>
    public class Pipeline : IDisposable
    {
        private readonly CommandCollection commands = new CommandCollection();

        private readonly PipelineReader<object> error = new PipelineReader<object>();

        internal Pipeline()
        {
        }

        /// <summary>
        /// The pipeline's commands.
        /// </summary>
        public CommandCollection Commands
        {
            get { return commands; }
        }

        /// <summary>
        /// The error records its commands wrote, each in a <see cref="PSObject"/>.
        /// </summary>
        public PipelineReader<object> Error
        {
            get { return error; }
        }

        /// <summary>
        /// Records the pipeline; the output is empty.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            List<ErrorRecord> errors = new List<ErrorRecord>();
            Collection<PSObject> output = CommandRecord.Invoke(commands, errors);
            foreach (ErrorRecord record in errors)
            {
                error.Queue.Enqueue(new PSObject(record));
            }
            return output;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads one stream of a pipeline.
    /// </summary>
    public class PipelineReader<T>
    {
        internal readonly Queue<T> Queue = new Queue<T>();

        /// <summary>
        /// The objects not read yet.
        /// </summary>
        public int Count
        {
            get { return Queue.Count; }
        }

        /// <summary>
        /// The next object.
        /// </summary>
        public T Read()
        {
            return Queue.Dequeue();
        }
    }

    /// <summary>
    /// The commands of a pipeline.
    /// </summary>
    public sealed class CommandCollection : Collection<Command>
    {
        /// <summary>
        /// Adds a script (one or more PowerShell lines).
        /// </summary>
        public void AddScript(string scriptContents)
        {
            Add(new Command(scriptContents, true));
        }
    }

    /// <summary>
    /// A command with its parameters.
    /// </summary>
    public sealed class Command
    {
        private readonly CommandParameterCollection parameters = new CommandParameterCollection();

        public Command(string command) : this(command, false)
        {
        }

        internal Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
        }

        /// <summary>
        /// The command's name, or the script.
        /// </summary>
        public string CommandText { get; private set; }

        /// <summary>
        /// Whether <see cref="CommandText"/> is a script.
        /// </summary>
        internal bool IsScript { get; private set; }

        /// <summary>
        /// The command's parameters.
        /// </summary>
        public CommandParameterCollection Parameters
        {
            get { return parameters; }
        }
    }

    /// <summary>
    /// The parameters of a command, in the order added.
    /// </summary>
    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        /// <summary>
        /// Adds a parameter with its value.
        /// </summary>
        public void Add(string name, object value)
        {
            Add(new CommandParameter(name, value));
        }
    }

    /// <summary>
    /// A parameter and its value.
    /// </summary>
    public sealed class CommandParameter
    {
        internal CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The parameter's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The parameter's value.
        /// </summary>
        public object Value { get; private set; }
    }
}
