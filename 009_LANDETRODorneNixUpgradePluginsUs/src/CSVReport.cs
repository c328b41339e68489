using System;
using System.IO;
using LANDETRO.Common.Logging;

namespace LANDETRO.DorneNix.Upgrade.Plugins.UserManagement
{
    /// <summary>
    /// Appends one line per user to a CSV file; the header is written only when the file does not
    /// exist yet, so reruns against the same path keep adding rows under the original header.
    /// </summary>
    internal class CSVReport
    {
        /// <summary>
        /// Has the migration process encountered any errors?
        /// </summary>
        public bool HasErrors { get; private set; }

        /// <summary>
        /// The path to this CSV
        /// </summary>
        public string Path { get; private set; }

        private ILogger Logger { get; set; }

        /// <summary>
        /// Creating the report can already write to disk, because the header is written from the
        /// constructor.
        /// </summary>
        public CSVReport(string path, ILogger logger)
        {
            Path = path;
            Logger = logger;

            // Write the header if the file hasn't been created yet
            if (!File.Exists(path))
            {
                Write("Result, OldGuid, NewGuid, UserName, UserEmail, ErrorDescription");
            }
        }

        /// <summary>
        /// Every call sets HasErrors, including the UserAlreadyExists and Skipped reasons, whose
        /// text reads as informational.
        /// </summary>
        public void FailedToAddUser(string oldGUID, string newGUID, string name, string email, EnumErrorReason errorReason)
        {
            Logger.InfoForce("CSVReport: [{0}] [{1}] [{2}] [{3}] failed to add user.", oldGUID, newGUID, email, name);
            HasErrors = true;
            string reason = "";
            switch (errorReason)
            {
                case EnumErrorReason.LANDETRODirectoryProblem:
                    reason = "Failed to migrate user to LANDETRO Directory. Ensure LANDETRO Directory is configured correctly.";
                    break;
                case EnumErrorReason.FmdbRulesProblem:
                    reason = "Failed to update LANDETRO DorneNix rule configuration database. Contact LANDETRO Support.";
                    break;
                case EnumErrorReason.UserAlreadyExists:
                    reason = "User already exists in LANDETRO Directory. Merging user details.";
                    break;
                case EnumErrorReason.Skipped:
                    reason = "User was already migrated. Migration skipped.";
                    break;
                case EnumErrorReason.LANDETROUserNoRules:
                    reason = "Error reading user information.";
                    break;
                case EnumErrorReason.BadUserName:
                    reason = "Invalid username format. Reconfigure user manually.";
                    break;
                case EnumErrorReason.PasswordComplexityProblem:
                    reason = "Password does not satisfy local policy password complexity rules.";
                    break;
                case EnumErrorReason.ADObjectNotFound:
                    reason = "Failed to migrate user / group because it was not found in the Active Directory.";
                    break;
                default:
                    reason = "Generic Error.";
                    break;
            }
            // Fields are joined with ", " and not quoted, so a name, email or reason containing a
            // comma shifts the later columns; the reason text also gets a trailing period, which
            // doubles the one already in each message.
            Write(string.Format("ERROR, {0}, {1}, {2}, {3}, {4}.", oldGUID, newGUID, name, email, reason));
        }

        public void UserAdded(string oldGUID, string newGUID, string name, string email)
        {
            Logger.InfoForce("CSVReport: [{0}] [{1}] [{2}] [{3}] user added.", oldGUID, newGUID, email, name);
            Write(string.Format("SUCCESS, {0}, {1}, {2}, {3}, User migrated successfully.", oldGUID, newGUID, name, email));
        }

        /// <summary>
        /// Opens, appends and closes the file on every call, so each row is on disk before the next
        /// user is processed. Write failures are only logged, so a missing row does not stop the
        /// migration and does not set HasErrors.
        /// </summary>
        private void Write(string append)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(Path, true))
                {
                    sw.WriteLine(append);
                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CSVReport::Write::Exception: failed to write to CSV file.", ex);
            }
        }
    }
}
