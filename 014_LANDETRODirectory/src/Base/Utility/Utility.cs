using System.DirectoryServices;

namespace LANDETRO.Directory.Base.Utility
{
    public static class Utility
    {
        static string Category = "DirectoryUtility";

        /// <summary>
        /// Our active directory error codes include extra data about the error within them. Storing just the error code here makes this generic for all language support and easier comparisons.
        /// </summary>
        /// <param name="extendedErrorMessage">The full error message from our failed operation.</param>
        /// <returns>Specific LDAP error code.</returns>
        public static string RetrieveLDAPErrorCodeFromMessage(string extendedErrorMessage)
        {
            // e.g. "... AcceptSecurityContext error, data 775, v1db1" yields "775". The result is
            // empty when "data" or a comma after it is missing. The match is case-sensitive and
            // uses the first "data", and a null message throws.
            var dataIndex = extendedErrorMessage.IndexOf("data");
            if (dataIndex < 0)
                return string.Empty;
            // Adding 4 skips the letters of "data", and Trim removes the surrounding spaces.
            var codeStart = dataIndex + 4;
            var codeEnd = extendedErrorMessage.IndexOf(",", codeStart);
            if (codeEnd < 0)
                return string.Empty;

            var returnCode = extendedErrorMessage.Substring(codeStart, codeEnd - codeStart);
            returnCode = returnCode.Trim();

            return returnCode;
        }

        #region Directory Entry Builder
        /// <summary>
        /// The authentication flags depend on whether both credentials are given and whether SSL is
        /// on. A missing username or password falls back to Secure, which binds as the current
        /// Windows identity.
        /// </summary>
        public static DirectoryEntry GetDirectoryEntry(string server, string username, string password, bool isSSLEnabled)
        {
            DirectoryEntry newEntry = null;

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                if (!isSSLEnabled)
                {
                    Diagnostic.Debug("Using entry with default credentials and normal port", Utility.Category);
                    // Signing and Sealing are added only when SSL is off.
                    newEntry = new DirectoryEntry(server, username, password, AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing);
                }
                else
                {
                     Diagnostic.Debug(@"Using entry with default credentials and SSL port", Category);
                    newEntry = new DirectoryEntry(server, username, password, AuthenticationTypes.Secure);
                }
            }
            else if (!isSSLEnabled)
            {
                Diagnostic.Debug(@"Using entry with user credentials and no security", Category);
                newEntry = new DirectoryEntry(server, username, password, AuthenticationTypes.None);
            }
            else
            {
                Diagnostic.Debug(@"Using entry with user credentials and SSL", Category);
                // Encryption has the same value as SecureSocketsLayer, so server must point at the
                // SSL port.
                newEntry = new DirectoryEntry(server, username, password, AuthenticationTypes.Encryption);
            }

            return newEntry;
        }
        #endregion
    }
}
