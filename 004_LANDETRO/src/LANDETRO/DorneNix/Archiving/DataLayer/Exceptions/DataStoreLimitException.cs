using System;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Exceptions
{
    /// <summary>
    /// Carries the limit and the offending size so callers can report both.
    /// </summary>
    public class DataStoreLimitException : Exception
    {
        public DataStoreLimitException(string message, int sizeLimit, int size)
            : base(message)
        {
            this.SizeLimit = sizeLimit;
            this.Size = size;
        }

        /// <summary>
        /// Set only through the constructor.
        /// </summary>
        public int SizeLimit { get; private set; }
        public int Size { get; private set; }
    }
}
