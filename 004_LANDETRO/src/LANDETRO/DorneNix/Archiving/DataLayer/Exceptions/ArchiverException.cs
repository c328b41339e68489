using System;

namespace LANDETRO.DorneNix.Archiving.DataLayer.Exceptions
{
    /// <summary>
    /// Raised when the archiver rejects a reference to an already uploaded email.
    /// </summary>
    public class ArchiverUploadException : Exception
    {
        public ArchiverUploadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        public ArchiverUploadException(string message)
            : base(message)
        {
        }
    }

    public class ItemSignatureFoundException : Exception
    {
        public ItemSignatureFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        public ItemSignatureFoundException(string message)
            : base(message)
        {
        }
    }
}
