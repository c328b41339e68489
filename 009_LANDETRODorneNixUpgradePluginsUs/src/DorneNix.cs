using System;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.UserManagement;
using LANDETRO.DorneNix.Utilities.Extensions;
using LANDETRO.Common.Logging;
using System.IO;
using System.Collections.Generic;

namespace LANDETRO.DorneNix.Upgrade.Plugins.UserManagement
{
    /// <summary>
    /// Rights gathered for one user ID from the rule users table; Admin is set only when every
    /// AdministratorAll bit is present.
    /// </summary>
    public class RuleUser
    {
        public FMPermissionSet Permission { get; set; }
        public bool Admin { get; set; }
    }
    /// <summary>
    /// Keeps one OLE DB connection to the Access rules database open from construction until
    /// Dispose.
    /// </summary>
    internal class FMRules : IDisposable
    {
        private ILogger Logger { get; set; }

        private readonly string _connectionstring;

        private OleDbConnection _connection;

        private bool _disposed = false;

        /// <summary>
        /// Fails with FileNotFoundException before any connection is attempted when the database
        /// file is missing. Exceptions from Open are not caught here, so a failed open also throws
        /// to the caller.
        /// </summary>
        public FMRules(string path, ILogger logger)
        {
            Logger = logger;

            // Throw if the file doesn't exist
            if (!File.Exists(path))
            {
                Logger.InfoForce("FMRules: [{0}] rule configuration file does not exist.", path);
                throw new FileNotFoundException();
            }

            // Convert the path to a connection string
            _connectionstring = new AccessConnectionString(path).ConnectionString;

            // Open the connection
            _connection = new OleDbConnection(_connectionstring);
            _connection.Open();
        }

        /// <summary>
        /// Folds every row of tb_ruleusers into one entry per user ID by OR-ing the permission sets
        /// from each of that user's rows. For example, rows "admins" and "faxusers" for the same ID
        /// give Administrator | Fax with Admin true.
        /// </summary>
        public Dictionary<string, RuleUser> LoadConfigredUsersRules()
        {
            Dictionary<string, RuleUser> rulesUsers = new Dictionary<string, RuleUser>();
            const string queryString = "SELECT * FROM tb_ruleusers";
            using (OleDbCommand command = new OleDbCommand(queryString, _connection))
            {
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {

                        string userId = reader.GetDBValue<string>("userid");
                        string rulesType = reader.GetDBValue<string>("ruletype");
                        bool alreadyInDictionary = false;
                        // Linear scan over the whole dictionary for each row, with an exact,
                        // case-sensitive key match, the same match rulesUsers.Add uses.
                        foreach (KeyValuePair<string, RuleUser> userDictionary in rulesUsers)
                        {
                            if (userDictionary.Key == userId)
                            {
                                FMPermissionSet foundSet;
                                if (DeterminePermissionSet(rulesType, out foundSet))
                                {
                                    userDictionary.Value.Permission |= foundSet;
                                    if (((foundSet & FMPermissionSet.Administrator) == FMPermissionSet.Administrator))
                                    {
                                        userDictionary.Value.Admin = true;
                                    }
                                }
                                alreadyInDictionary = true;
                            }
                        }
                        // A user is added even when the rule type is not recognised, with
                        // Permission left at its default and Admin false, so every user ID in the
                        // table appears in the result.
                        if (!alreadyInDictionary)
                        {
                            RuleUser newRuleUser = new RuleUser();
                            FMPermissionSet foundSet;
                            if (DeterminePermissionSet(rulesType, out foundSet))
                            {
                                newRuleUser.Permission = foundSet;
                                if (((foundSet & FMPermissionSet.Administrator) == FMPermissionSet.Administrator))
                                {
                                    newRuleUser.Admin = true;
                                }
                            }
                            rulesUsers.Add(userId, newRuleUser);
                        }
                    }
                }
            }
            return rulesUsers;
        }
        /// <summary>
        /// Returns false and None for any rule type other than the four names listed. Matching
        /// ignores surrounding whitespace and case. A null value throws.
        /// </summary>
        private bool DeterminePermissionSet(string value, out FMPermissionSet set)
        {
            set = 0;
            switch (value.Trim().ToLower())
            {
                case "admins":
                    set |= FMPermissionSet.Administrator;
                    return true;
                case "faxusers":
                    set |= FMPermissionSet.Fax;
                    return true;
                case "smsusers":
                    set |= FMPermissionSet.Sms;
                    return true;
                case "webapiusers":
                    set |= FMPermissionSet.WSAPI;
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Change all fax, sms, email, and export rules with the specified old user email/windows-NT to new user email/windows-NT.
        /// </summary>
        /// <param name="oldValue">The old value to replace.</param>
        /// <param name="newValue">The new value to replace with.</param>
        /// <returns>True on success; false if an update failed.</returns>
        public bool UpdateUserIDs(string oldValue, string newValue)
        {
            Logger.InfoForce("FMRules::UpdadateUserIDs: Updating [tb_ruleusers] with [{0}] from [{1}].", oldValue, newValue);
            // Only user IDs exactly equal to the old value are matched, and each such row is
            // overwritten with the whole new value.
            const string commandText = "UPDATE tb_ruleusers SET userId=? WHERE userId = ?";
            const string updateUserSMSUserLinesWithName = "UPDATE tb_userslinesinfo SET UsersLines_UserID=? WHERE  UsersLines_UserID = ?";
            // Exceptions are logged and swallowed, and the method returns false. A failure in
            // either statement before Commit leaves both tables unchanged, because the transaction
            // is disposed without being committed.
            try
            {
                using (OleDbTransaction transaction = _connection.BeginTransaction())
                {
                    Logger.InfoForce("FMRules::UpdadateUserIDs: Changing tb_ruleusers ....");
                    using (OleDbCommand myOleDbCommand = new OleDbCommand(commandText, _connection))
                    {
                        myOleDbCommand.Transaction = transaction;
                        // OLE DB binds "?" placeholders by position, not by name, so the
                        // parameters must be added in the order the placeholders appear: new value
                        // first, then the old value.
                        myOleDbCommand.Parameters.AddWithValue("@newValue", newValue ?? string.Empty);
                        myOleDbCommand.Parameters.AddWithValue("@oldValue", oldValue);
                        Int32 rowsAffected = myOleDbCommand.ExecuteNonQuery();
                        Logger.InfoForce("FMRules::UpdadateUserIDs: tb_ruleusers = {0}", rowsAffected);
                    }
                    Logger.InfoForce("FMRules::UpdadateUserIDs: Changing tb_userslinesinfo ....");
                    using (OleDbCommand myOleDbCommand = new OleDbCommand(updateUserSMSUserLinesWithName, _connection))
                    {
                        myOleDbCommand.Transaction = transaction;
                        myOleDbCommand.Parameters.AddWithValue("@newValue", newValue ?? string.Empty);
                        myOleDbCommand.Parameters.AddWithValue("@oldValue", oldValue);
                        Int32 rowsAffected = myOleDbCommand.ExecuteNonQuery();
                        Logger.InfoForce("FMRules::UpdadateUserIDs: tb_userslinesinfo = {0}", rowsAffected);
                    }
                    // Both tables are updated together or not at all.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("FMRules::UpdadateUserIDs: [{0}] [{1}]", commandText, updateUserSMSUserLinesWithName);
                Logger.Error("FMRules::UpdadateUserIDs::Exception:", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Change all fax, sms, email, and export rules with the specified old user email/windows-NT to new user email/windows-NT.
        /// This method is used for upgrading from 8.2 or earlier or when LANDETRO Directory Service is being used.
        /// </summary>
        /// <param name="oldValue">The old value to replace. Typically will be formatted like DORNENIX-PC\GFIFAXERService.</param>
        /// <param name="newValue">The new value to replace with. Typically will be formatted like NAME@DOMAIN.COM or DOMAIN\NAME. Does not have ability to change from NAME@DOMAIN.COM to DOMAIN\NAME, must remove -'s.</param>
        /// <returns>True on success; false if an update failed.</returns>
        public bool UpdateUserIDsTALNOVO(string oldValue, string newValue)
        {
            Logger.InfoForce("FMRules::UpdadateUserIDs: Updating [tb_ruleusers] with [{0}] from [{1}].", oldValue, newValue);
            // Despite its name, newVal is the old value with braces and hyphens removed. For
            // example, "{AB-12}" becomes "AB12". It lets the line-info update also match user IDs
            // stored in that unbraced, unhyphenated form.
            string newVal = Regex.Replace(oldValue, "[{}-]", "");
            // Only user IDs exactly equal to the old value are matched.
            const string commandText = "UPDATE tb_ruleusers SET userId=? WHERE userId = ?";
            // Only tb_userslinesinfo is also matched on the stripped form; tb_ruleusers uses the
            // old value as given.
            const string updateUserSMSUserLinesWithName = "UPDATE tb_userslinesinfo SET UsersLines_UserID=? WHERE  UsersLines_UserID = ? OR UsersLines_UserID = ?";
            try
            {
                using (OleDbTransaction transaction = _connection.BeginTransaction())
                {
                    Logger.InfoForce("FMRules::UpdadateUserIDs: Changing tb_ruleusers ....");
                    using (OleDbCommand myOleDbCommand = new OleDbCommand(commandText, _connection))
                    {
                        myOleDbCommand.Transaction = transaction;
                        myOleDbCommand.Parameters.AddWithValue("@newValue", newValue ?? string.Empty);
                        myOleDbCommand.Parameters.AddWithValue("@oldValue", oldValue);
                        Int32 rowsAffected = myOleDbCommand.ExecuteNonQuery();
                        Logger.InfoForce("FMRules::UpdadateUserIDs: tb_ruleusers = {0}", rowsAffected);
                    }
                    Logger.InfoForce("FMRules::UpdadateUserIDs: Changing tb_userslinesinfo ....");
                    using (OleDbCommand myOleDbCommand = new OleDbCommand(updateUserSMSUserLinesWithName, _connection))
                    {
                        myOleDbCommand.Transaction = transaction;
                        // The order must match the placeholders: new value, then the old value,
                        // then the stripped value.
                        myOleDbCommand.Parameters.AddWithValue("@newValue", newValue ?? string.Empty);
                        myOleDbCommand.Parameters.AddWithValue("@oldValue", oldValue);
                        myOleDbCommand.Parameters.AddWithValue("@newVal", newVal);
                        Int32 rowsAffected = myOleDbCommand.ExecuteNonQuery();
                        Logger.InfoForce("FMRules::UpdadateUserIDs: tb_userslinesinfo = {0}", rowsAffected);
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("FMRules::UpdadateUserIDs: [{0}] [{1}]", commandText, updateUserSMSUserLinesWithName);
                Logger.Error("FMRules::UpdadateUserIDs::Exception:", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Safe to call more than once; only the first call disposes the connection.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                if (_connection != null)
                {
                    _connection.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
