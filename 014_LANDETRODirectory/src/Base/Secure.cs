using System.Text;
using System.Security.Cryptography;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Hashes our strings using SHA256 Algorithm.
    /// </summary>
    public class Secure
    {
        /// <summary>
        /// The random bytes added to the password to prevent certain kinds of attacks.
        /// </summary>
        private const string Pepper = "PEPPER_PLACEHOLDER";
        /// <summary>
        /// A single SHA256Managed instance is shared. It is not thread-safe, so every use is locked
        /// on it.
        /// </summary>
        static SHA256Managed sha256 = new SHA256Managed();

        /// <summary>
        /// Hashes a string using the SHA256 algorithm.
        /// </summary>
        /// <param name="pw">The password.</param>
        /// <param name="salt">The randomized salt.</param>
        /// <returns>The SHA256 hashed password.</returns>
        public static string SecurePassword(string pw, string salt)
        {
            byte[] hash;
            lock (sha256)
            {
                // The input is pw, then salt, then Pepper, encoded as ASCII. Changing the order or
                // the encoding changes every hash already stored.
                hash = sha256.ComputeHash(Encoding.ASCII.GetBytes(pw + salt + Pepper));
            }
            string hashBase64 = System.Convert.ToBase64String(hash);
            return hashBase64;
        }
    }
}
