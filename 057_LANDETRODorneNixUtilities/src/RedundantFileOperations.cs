using System;
using System.IO;
using System.Threading;

namespace LANDETRO.DorneNix.Utilities
{
    /// <summary>
    /// File operations that are tried again while another process still holds the file. They
    /// report failure by their result, never by an exception.
    /// </summary>
    public static class RedundantFileOperations
    {
        /// <summary>
        /// Moves a file, trying up to retries times with delay milliseconds between tries.
        /// </summary>
        /// <param name="source">The file to move.</param>
        /// <param name="destination">The new path.</param>
        /// <param name="retries">How many times to try.</param>
        /// <param name="delay">Milliseconds to wait after a failed try.</param>
        /// <returns>True when the file was moved; false when every try failed.</returns>
        public static bool Move(string source, string destination, int retries, int delay)
        {
            for (int i = 0; i < retries; i++)
            {
                try
                {
                    File.Move(source, destination);
                    return true;
                }
                catch (Exception)
                {
                    Thread.Sleep(delay);
                }
            }

            return false;
        }

        /// <summary>
        /// Opens an existing file, trying up to retries times with delay milliseconds between
        /// tries. Others may read the file while it is open, not write it.
        /// </summary>
        /// <param name="path">The file to open.</param>
        /// <param name="access">The access wanted.</param>
        /// <param name="retries">How many times to try.</param>
        /// <param name="delay">Milliseconds to wait after a failed try.</param>
        /// <returns>The open stream; null when every try failed.</returns>
        public static Stream Open(string path, FileAccess access, int retries, int delay)
        {
            for (int i = 0; i < retries; i++)
            {
                try
                {
                    return new FileStream(path, FileMode.Open, access, FileShare.Read);
                }
                catch (Exception)
                {
                    Thread.Sleep(delay);
                }
            }

            return null;
        }
    }
}
