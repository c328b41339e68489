using System;
using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.Settings
{
    /// <summary>
    /// Thrown when a report name collides with an existing one; the protected constructor lets the
    /// exception cross serialization boundaries with its state.
    /// </summary>
    [Serializable]
    public class DuplicateReportNameException : Exception, ISerializable
    {
        public DuplicateReportNameException()
            : base()
        { }

        public DuplicateReportNameException(string message)
            : base(message)
        { }

        public DuplicateReportNameException(string message, Exception inner)
            : base(message, inner)
        { }

        protected DuplicateReportNameException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
