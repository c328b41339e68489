// Stand-in, not the real PowerShell: the members of System.Management.Automation that 042 (PSExec)
// and 052 (ForeignConnector) call, nothing more. Commands are recorded, not run (see CommandRecord.cs).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    /// <summary>
    /// A user name and password; the callers pass none (the current logon).
    /// </summary>
    public sealed class PSCredential
    {
    }

    /// <summary>
    /// A snap-in failed to load; the stand-in loads every snap-in.
    /// </summary>
    public class PSSnapInException : Exception
    {
    }

    /// <summary>
    /// A cmdlet threw; the stand-in's commands never throw.
    /// </summary>
    public class CmdletInvocationException : Exception
    {
    }

    /// <summary>
    /// An object of a pipeline's output or error stream, with the public properties of the object it wraps.
    /// </summary>
    public class PSObject
    {
        private readonly object baseObject;

        internal PSObject(object baseObject)
        {
            this.baseObject = baseObject;
        }

        /// <summary>
        /// The properties of the wrapped object.
        /// </summary>
        public IEnumerable<PSPropertyInfo> Properties
        {
            get { return baseObject.GetType().GetProperties().Select(p => (PSPropertyInfo)new PSProperty(p, baseObject)); }
        }

        public override string ToString()
        {
            return baseObject.ToString();
        }
    }

    /// <summary>
    /// A property of a <see cref="PSObject"/>.
    /// </summary>
    public abstract class PSPropertyInfo
    {
        /// <summary>
        /// The full name of the property's type.
        /// </summary>
        public abstract string TypeNameOfValue { get; }

        /// <summary>
        /// The property's value.
        /// </summary>
        public abstract object Value { get; }
    }

    /// <summary>
    /// A .NET property of the wrapped object.
    /// </summary>
    public class PSProperty : PSPropertyInfo
    {
        private readonly Reflection.PropertyInfo property;

        private readonly object target;

        internal PSProperty(Reflection.PropertyInfo property, object target)
        {
            this.property = property;
            this.target = target;
        }

        public override string TypeNameOfValue
        {
            get { return property.PropertyType.FullName; }
        }

        public override object Value
        {
            get { return property.GetValue(target, null); }
        }
    }

    /// <summary>
    /// An error a command wrote without throwing.
    /// </summary>
    public class ErrorRecord
    {
        internal ErrorRecord(Exception exception, string activity, string targetName)
        {
            Exception = exception;
            CategoryInfo = new ErrorCategoryInfo(activity, targetName, exception.GetType().Name);
            FullyQualifiedErrorId = exception.GetType().Name + "," + activity;
        }

        /// <summary>
        /// The error.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// The error's category, command, target and reason.
        /// </summary>
        public ErrorCategoryInfo CategoryInfo { get; private set; }

        /// <summary>
        /// The error's identifier.
        /// </summary>
        public string FullyQualifiedErrorId { get; private set; }

        public override string ToString()
        {
            return Exception.Message;
        }
    }

    /// <summary>
    /// The category of an <see cref="ErrorRecord"/>; its text names the reason (the exception's type).
    /// </summary>
    public class ErrorCategoryInfo
    {
        private readonly string text;

        internal ErrorCategoryInfo(string activity, string targetName, string reason)
        {
            text = "ObjectNotFound: (" + targetName + ":String) [" + activity + "], " + reason;
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// The objects of one stream.
    /// </summary>
    public class PSDataCollection<T> : Collection<T>
    {
    }

    /// <summary>
    /// The streams of a <see cref="PowerShell"/> besides its output.
    /// </summary>
    public sealed class PSDataStreams
    {
        private readonly PSDataCollection<ErrorRecord> error = new PSDataCollection<ErrorRecord>();

        /// <summary>
        /// The error records its commands wrote.
        /// </summary>
        public PSDataCollection<ErrorRecord> Error
        {
            get { return error; }
        }
    }

    /// <summary>
    /// One command with its parameters, run in a runspace.
    /// </summary>
    public sealed class PowerShell : IDisposable
    {
        private readonly List<Command> commands = new List<Command>();

        private readonly PSDataStreams streams = new PSDataStreams();

        private PowerShell()
        {
        }

        /// <summary>
        /// The runspace the command runs in.
        /// </summary>
        public Runspace Runspace { get; set; }

        /// <summary>
        /// The error stream.
        /// </summary>
        public PSDataStreams Streams
        {
            get { return streams; }
        }

        /// <summary>
        /// A new, empty PowerShell.
        /// </summary>
        public static PowerShell Create()
        {
            return new PowerShell();
        }

        /// <summary>
        /// Adds a command to the pipeline.
        /// </summary>
        public PowerShell AddCommand(string cmdlet)
        {
            commands.Add(new Command(cmdlet));
            return this;
        }

        /// <summary>
        /// Adds a parameter to the last command.
        /// </summary>
        public PowerShell AddParameter(string parameterName, object value)
        {
            commands[commands.Count - 1].Parameters.Add(parameterName, value);
            return this;
        }

        /// <summary>
        /// Records the pipeline; the output is empty.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            return CommandRecord.Invoke(commands, streams.Error);
        }

        public void Dispose()
        {
        }
    }
}
