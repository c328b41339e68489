using System;
using LANDETRO.Directory.Base;

namespace LANDETRO.Directory.Data
{
    /// <summary>Represents an error that occurs during the process of an entry(User, Grouo or Container) via the DirectoryService.</summary>
    [Serializable]
    public class TALNOVOError
    {
        /// <summary>Gets or sets the error associated with the exception.</summary>
        private LANDETRODirectoryError directoryError;

        /// <summary>
        /// Carries one directory error code. The default constructor leaves it at Empty (0).
        /// </summary>
        public LANDETRODirectoryError DirectoryError
        {
            get { return directoryError; }
            set { directoryError = value; }
        }

        public TALNOVOError()
        {
        }

        /// <summary>
        /// The error is stored as given, with no range check.
        /// </summary>
        public TALNOVOError(LANDETRODirectoryError error)
        {
            directoryError = error;
        }
    }
}
