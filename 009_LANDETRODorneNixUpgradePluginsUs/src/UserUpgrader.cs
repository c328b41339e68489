using System;
using System.Collections.Generic;
using System.Text;
using LANDETRO.DorneNix.Common.Interfaces;
using LANDETRO.DorneNix.UserManagement;
using System.Data.OleDb;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using System.IO;
using LANDETRO.DorneNix.UserManagement.Service;
using LANDETRO.DorneNix.Utilities.Extensions;
using LANDETRO.DorneNix.Common;
using LANDETRO.Common.Logging;

namespace LANDETRO.DorneNix.Upgrade.Plugins.UserManagement
{
    enum EnumErrorReason
    {
        LANDETRODirectoryProblem,
        FmdbRulesProblem,
        PasswordComplexityProblem,
        BadUserName,
        UserAlreadyExists,
        GenericError,
        LANDETROUserNoRules,
        OK,
        Skipped,
        ADObjectNotFound
    }



    public class UserUpgrader : IUpgrade
    {
        private readonly string _rulePath;
        private readonly string _userPath;
        private readonly string _logFilePath;

        private static ILogger Logger { get; set; }

        public string Description
        {
            get { return "Upgrades the users from the old AD/SMTP methods to the new AD/LANDETRO Directory functionality using the new users functions."; }
        }

        public string Name
        {
            get { return "Upgrade.UserManagement"; }
        }

        // constructor
        public UserUpgrader()
        {
            // Three paths share the root directory, so the root must end with a separator for the
            // suffixes below to join correctly.
            _logFilePath = _rulePath = _userPath = FMDirectory.GetRootDirectory();

            // add 'data\databases\' folder / file path
            _rulePath += "data\\databases\\fmdb_rul.mdb";
            // The user database sits directly under the root, unlike the rules database under
            // data\databases.
            _userPath += "fmdb_usr.mdb";

            _logFilePath += "UserUpgradeLogs\\";

            // Runs in the constructor, so just creating the plugin makes the log folder.
            if (!Directory.Exists(_logFilePath))
            {
                Directory.CreateDirectory(_logFilePath);
            }

            // add top format
            _logFilePath += string.Format("Upgrade.UserManagement.{0}.csv",
                DateTime.Now.ToString("yyyyMMddHHmmssfff"));
        }

        /// <summary>
        /// call upgrade function
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public bool Upgrade(string[] arguments, ILogger logger)
        {
            Logger = logger;
            FMUserManagementService srv;
            DSType dsType;

            try
            {
                // creates the config file if it does not already exist. 
                srv = new FMUserManagementService();

                if (srv == null)
                {
                    throw new Exception("Failed to create FMUserManagementService");
                }
                

                // get the dornenix environment type, if it has TALNOVO selected, then we need to perform an AD upgrade, if it has TALNOVO Disabled
                // then we need to create the users in LANDETRO Directory

                dsType = srv.GetDirectoryServiceType();

                Logger.InfoForce("Environment: {0} ", dsType);

                CSVReport report = new CSVReport(_logFilePath, Logger);

                // Both disabled directory types use the SMTP user database; only eDStypeTALNOVO uses
                // the AD path. Any other value stops before the report is used.
                if (dsType == DSType.TALNOVO || dsType == DSType.SMTPDB)
                {
                    // do smtp
                    UpgradeFromSMTP(srv, report);
                }
                else if (dsType == DSType.AD)
                {
                    //do AD
                    UpgradeFromAD(srv, report);
                }
                else
                {
                    Logger.Error("Error: invalid environment type.");
                    return false;
                }

                // Any failure row written to the report makes the whole step return false, even
                // though the other users were processed.
                if (report.HasErrors == true)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Upgrade::Exception:", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// perform an upgrade on an AD environment
        /// </summary>
        /// <param name="srv"></param>
        private void UpgradeFromAD(FMUserManagementService srv, CSVReport report)
        {
            using (FMRules rules = new FMRules(_rulePath, Logger))
            {
                // load the configured users
                Dictionary<string, RuleUser> users = rules.LoadConfigredUsersRules();

                // variables
                bool isUser;
                string oldGuid;
                string newGuid;
                FMObject fmObject;

                foreach (var item in users)
                {
                    // we only need to add / modify the user on AD
                    isUser = false;
                    oldGuid = item.Key;
                    newGuid = string.Empty;

                    Logger.InfoForce("UpgradeFromAD: Migrating {0}...", oldGuid);

                    fmObject = null;
                    // using the FMUserManagementService, add the FMObject to the environment, using the permissions specified.
                    try
                    {
                        // A throw or a null result falls into the catch below. That catch only
                        // classifies the failure for the report and always skips this object.
                        fmObject = srv.AddFMObject(oldGuid, item.Value.Permission);

                        if (fmObject == null)
                        {
                            throw new Exception("Failed to add FMObject.");
                        }

                        // The returned object decides the path: an FMUser carries a user name for
                        // the report, anything else is handled as a group and its members are
                        // rewritten.
                        isUser = fmObject as FMUser != null;
                        newGuid = fmObject.ObjectGuid;

                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorFormat("UpgradeFromAD: Exception: failed to add user. ID:[{0}] Exception:[{1}]", item.Key, ex.Message);
                        // search for the user or the group? 
                        var obj = SearchForObject(item.Key, srv); // can only search by mail or name

                        if (obj == null)
                        {
                            Logger.Error("UpgradeFromAD: User / Group not found in AD.");
                            report.FailedToAddUser(item.Key, item.Key, "", "", EnumErrorReason.ADObjectNotFound);
                        }
                        else
                        {
                            Logger.Error("UpgradeFromAD: User / Group found in AD but cannot be added - GENERIC ERROR!");
                            report.FailedToAddUser(item.Key, item.Key, obj.CommonName, obj.EmailAddress, EnumErrorReason.GenericError);
                        }

                        // skip!!
                        continue;
                    }

                    // if we created a user with ADMIN enabled, we want to send the user an email telling them 
                    // to log onto the system to learn the password. 
                    if (item.Value.Admin)
                    {
                        // send email with password
                        try
                        {
                            srv.SendWelcomeEmailUsingId(newGuid);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("UpgradeFromAD: failed to send email", ex);
                        }
                    }

                    // if the IDs are different we need to update the DB entries
                    if (!string.Equals(newGuid, oldGuid))
                    {
                        // A failed rule rewrite skips the group-member pass and the report row for
                        // this object, but any welcome email above has already been sent.
                        if (rules.UpdateUserIDs(oldGuid, newGuid) == false)
                        {
                            // failed to update ids. 
                            Logger.InfoForce("UpgradeFromAD: UpdateUserIDs!!! FAILED - ");
                            report.FailedToAddUser(oldGuid, newGuid, "", "", EnumErrorReason.FmdbRulesProblem);
                            continue;
                        }
                    }
                    else
                    {
                        Logger.InfoForce("UpgradeFromAD: newGuid and oldGuid are equivalent, no need to update rules.");
                    }

                    // step 3, update the configured groups AND users
                    if (isUser == false)
                    {
                        // is a group / object 
                        // get all user members
                        foreach (var guid in srv.GetFMGroupUsers(newGuid))
                        {
                            // The rules may still refer to each group member by its native
                            // byte-order ID, so that form is rewritten to the ObjectGuid string. A
                            // failure here is only logged and does not mark the group as failed in
                            // the report.
                            if (rules.UpdateUserIDs(GuidToNativeGuid(guid.ObjectGuid), guid.ObjectGuid) == false)
                            {
                                // failed to update ids. 
                                Logger.InfoForce("UpgradeFromAD: UpdateUserIDs!!! FAILED - " + guid.ObjectGuid);
                            }
                        }

                        // next, get all group members
                        foreach (var guid in srv.GetFMGroupGroups(newGuid))
                        {
                            // convert id to a SQL friendly string. 
                            if (rules.UpdateUserIDs(GuidToNativeGuid(guid.ObjectGuid), guid.ObjectGuid) == false)
                            {
                                // failed to update ids. 
                                Logger.InfoForce("UpgradeFromAD: UpdateUserIDs!!! FAILED - " + guid.ObjectGuid);
                            }
                        }
                    }

                    // calculate user name.
                    string username = string.Empty;

                    // if present store user name. 
                    if (isUser)
                    {
                        // The as-cast is redundant after the direct cast; isUser guarantees
                        // fmObject is an FMUser here.
                        username = ((FMUser)fmObject as FMUser).UserName;
                    }

                    report.UserAdded(oldGuid, newGuid, username, fmObject.EmailAddress);
                }
            }
        }

        private string GuidToNativeGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return string.Empty;
            }

            // Guid.ToByteArray stores the first three fields little-endian, so the hex text
            // differs from the dashed form: "00112233-4455-6677-8899-aabbccddeeff" becomes
            // "33221100554477668899aabbccddeeff". The rules database holds member IDs in this byte
            // order.
            Byte[] fromString = new Guid(guid).ToByteArray();
            StringBuilder result = new StringBuilder(fromString.Length);
            foreach (Byte b in fromString)
            {
                // Two lowercase hex digits per byte: 16 bytes give a 32-character string with no
                // dashes or braces.
                result.AppendFormat("{0:x2}", b);
            }

            return result.ToString();
        }

        /// <summary>
        /// Perform an upgrade of operations from an existing SMTP installation.
        /// </summary>
        /// <param name="srv"></param>
        /// <param name="report"></param>
        private void UpgradeFromSMTP(FMUserManagementService srv, CSVReport report)
        {
            // load the TALNOVO Users database 
            if (File.Exists(_userPath) == false)
            {
                Logger.InfoForce("UpgradeFromSMTP: [{0}] user configuration file does not exist.",
                                _userPath);
                return;
            }

            // steps
            // 1. load users from SMTP database.
            // 2. Load users rules from rules. 
            // 3. Create the new user
            // 4. Update the rules
            // 5. Update any potential groups.
            using (FMRules rules = new FMRules(_rulePath, Logger))
            {
                using (OleDbConnection smtpDb = new OleDbConnection(new AccessConnectionString(_userPath).ConnectionString))
                {
                    smtpDb.Open();

                    // load users
                    var users = rules.LoadConfigredUsersRules();

                    // load processed users
                    var processedUsers = LoadAlreadyMigratedUsers(smtpDb);

                    using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM UserTable", smtpDb))
                    {
                        using (OleDbDataReader reader = cmd.ExecuteReader())
                        {
                            string oldGuid, newGuid;

                            while (reader.Read())
                            {
                                newGuid = "";

                                // step 1, load user
                                var user = ParseUserFromReader(reader, out oldGuid);

                                if (string.IsNullOrWhiteSpace(oldGuid))
                                {
                                    Logger.InfoForce("UpgradeFromSMTP: invalid user ID.");
                                    continue;
                                }

                                // validate the user, user name needs to be valid
                                if (string.IsNullOrWhiteSpace(user.UserName) || user.UserName.Contains("@"))
                                {
                                    Logger.InfoForce("UpgradeFromSMTP: [{0}] user has an invalid user name, skipping.",
                                                     oldGuid);
                                    report.FailedToAddUser(oldGuid, oldGuid, user.UserName, user.EmailAddress, EnumErrorReason.BadUserName);
                                    continue;
                                }

                                
                                // validate the user, has it already been processed?
                                if (processedUsers.Contains(oldGuid))
                                {
                                    Logger.InfoForce("UpgradeFromSMTP: [{0}] user already migrated, skipping.",
                                                     oldGuid);
                                    report.FailedToAddUser(oldGuid, oldGuid, user.UserName, user.EmailAddress, EnumErrorReason.Skipped);
                                    continue;
                                }


                                // step 2, load the rules
                                RuleUser ruleUser;
                                // Only users with configured rules are migrated. Rows without
                                // rules are reported but never recorded, so they are looked at
                                // again on each run.
                                if (!users.TryGetValue(oldGuid, out ruleUser))
                                {
                                    // someone may have been added to DB, without anyone being 
                                    // configured for the DB we don't want to upgrade, just ignore.
                                    Logger.InfoForce("UpgradeFromSMTP: [{0}] user does not have any rules, nothing to update.", oldGuid);
                                    report.FailedToAddUser(oldGuid, oldGuid, user.UserName, user.EmailAddress, EnumErrorReason.LANDETROUserNoRules);
                                    continue;
                                }


                                // step 3, insert the user on LANDETRO Directory. 
                                // this call also handles the creation of administrators vs users. 
                                EnumErrorReason reason = InsertSMTPUser(out newGuid, oldGuid, ruleUser, user, srv);
                                // UserAlreadyExists still has a usable newGuid, so it goes on to
                                // the rule update and is recorded as migrated.
                                if (reason != EnumErrorReason.OK && reason != EnumErrorReason.UserAlreadyExists)
                                {
                                    report.FailedToAddUser(oldGuid, newGuid, user.UserName, user.EmailAddress, reason);
                                    continue;
                                }


                                // step 4, update the rules (if required).
                                if (!string.Equals(oldGuid, newGuid))
                                {
                                    // update rules 
                                    if (rules.UpdateUserIDsTALNOVO(oldGuid, newGuid) == false)
                                    {
                                        // failed to update ids. 
                                        Logger.InfoForce("UpgradeFromSMTP: UpdateUserIDs!!! FAILED ");
                                        report.FailedToAddUser(oldGuid, newGuid, user.UserName, user.EmailAddress, EnumErrorReason.FmdbRulesProblem);
                                        continue;
                                    }
                                }
                                else
                                {
                                    Logger.InfoForce("UpgradeFromSMTP: newGuid and oldGuid are equivalent, no need to update rules.");
                                }

                                if (reason == EnumErrorReason.UserAlreadyExists)
                                {
                                    report.FailedToAddUser(oldGuid, newGuid, user.UserName, user.EmailAddress, reason);
                                }
                                else
                                {
                                    report.UserAdded(oldGuid, newGuid, user.UserName, user.EmailAddress);
                                }

                                // step 5, update the TALNOVO_Users database (don't forget, If we error and then add this user after
                                // fixing the problem. we will have overwritten the configured user.)
                                InsertUserID(oldGuid, smtpDb);



                                // step 6 - send admin emails
                                if (ruleUser.Admin)
                                {
                                    Logger.InfoForce("UpgradeFromSMTP: User [{0}],[{1}],[{2}] is an administrator to send email.", newGuid, user.UserName, user.EmailAddress);

                                    // if admin - send email. 
                                    try
                                    {
                                        srv.SendWelcomeEmail(user);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error("UpgradeFromSMTP: failed to send email", ex);
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// insert a SMTP user into the LANDETRO Directory. 
        /// </summary>
        /// <param name="newGuid"></param>
        /// <param name="ruleUser"></param>
        /// <param name="user"></param>
        /// <param name="srv"></param>
        private EnumErrorReason InsertSMTPUser(out string newGuid, string oldGuid, RuleUser ruleUser, FMUser user, FMUserManagementService srv, int index = 1)
        {
            EnumErrorReason result = EnumErrorReason.GenericError;
            newGuid = "";

            try
            {
                Logger.InfoForce("UpgradeFromSMTP::InsertSMTPUser: Creating User. UserName: [{0}]  EmailAddress: [{1}] ", 
                    user.UserName, user.EmailAddress);

                // validate password
                if(srv.ValidatPassword(((FMUserEx)user).Password) != PasswordValidation.PasswordValid)
                {
                    Logger.Error("UpgradeFromSMTP::InsertSMTPUser: Password Invalid");
                    return EnumErrorReason.PasswordComplexityProblem;
                }

                if (ruleUser.Admin)
                {
                    newGuid = srv.CreateTALNOVOAdministrator((FMUserEx)user, ruleUser.Permission);
                }
                else
                {
                    newGuid = srv.CreateFMUser((FMUserEx)user, ruleUser.Permission);
                }
                

                if(string.IsNullOrWhiteSpace(newGuid))
                {
                    throw new Exception("result from 'CreateFMUser' is empty.");
                }

                result = EnumErrorReason.OK;
            }
            catch (Exception ex)
            {
                Logger.Error("UpgradeFromSMTP::InsertSMTPUser::Exception [{0}]", ex.Message);
                Logger.Error(ex);

                // step 3, see if the user already exists
                FMUser fmUser = SearchForUser(oldGuid, srv);

                if (fmUser == null)
                {
                    fmUser = SearchForUser(user.EmailAddress, srv, FMSearchType.EmailAddress);
                }

                if (fmUser == null)
                {
                    fmUser = SearchForUser(user.UserName, srv, FMSearchType.UserName);
                }

                if (fmUser == null)
                {
                    // user doesn't exist, we couldn't create user, something is wrong. 
                    Logger.Error("UpgradeFromSMTP::InsertSMTPUser: User not found, in LANDETRO Directory, generic error.");
                    // This is reached both when no user is found and, through the initial value,
                    // when the found user matches neither email nor name.
                    result = EnumErrorReason.LANDETRODirectoryProblem;
                }
                else if (fmUser.EmailAddress != null && user.EmailAddress != null &&
                         fmUser.EmailAddress.ToLowerInvariant().Trim() == user.EmailAddress.ToLowerInvariant().Trim())
                {
                    // if email address is the same, we will use the existing ID
                    user = fmUser;
                    newGuid = fmUser.ObjectGuid;

                    Logger.InfoForce("UpgradeFromSMTP::InsertSMTPUser: User with same email address found, using this user instead. Address: [{0}] Guid: [{1}]. ",
                        user.EmailAddress, user.ObjectGuid);

                    result = EnumErrorReason.UserAlreadyExists;
                }
                else if (fmUser.UserName.ToLowerInvariant().Trim() == user.UserName.ToLowerInvariant().Trim())
                {
                    // retry with different username on conflict, until index reaches 5
                    if (index >= 5)
                    {
                        Logger.Error("UpgradeFromSMTP::InsertSMTPUser: Index >= 5, LANDETRO Directory problem");
                        result = EnumErrorReason.LANDETRODirectoryProblem;
                    }
                    else
                    {
                        // The suffix builds up over attempts: "jsmith" becomes "jsmith1", then
                        // "jsmith12", then "jsmith123". The user object is changed in place, so
                        // the caller's copy of the name changes as well.
                        user.UserName += index.ToString();

                        index++;

                        Logger.InfoForce("UpgradeFromSMTP::InsertSMTPUser: User Address: [{0}] Guid: [{1}]. ",
                            user.EmailAddress, user.ObjectGuid);

                        result = InsertSMTPUser(out newGuid, oldGuid, ruleUser, user, srv, index);

                        // A user created under a changed name is reported as UserAlreadyExists
                        // rather than OK, so the CSV row flags the renamed account.
                        if (result == EnumErrorReason.OK)
                        {
                            result = EnumErrorReason.UserAlreadyExists;
                        }
                    }
                }

                // else, all other cases, error out and report a LANDETRO Directory problem!
            }

            return result;
        }


        /// <summary>
        /// Search for the FMUser on LANDETRO Directory using the supplied parameters.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="srv"></param>
        /// <returns></returns>
        private FMUser SearchForUser(string filter, FMUserManagementService srv, FMSearchType searchType = FMSearchType.ObjectGuid)
        {
            FMUser user = null;
            try
            {
                user = srv.SearchForFMUser(searchType, filter);

                // A null result is turned into an exception so that both outcomes share one log
                // line; callers only ever get a user or null.
                if (user == null)
                {
                    throw new Exception("SearchForFMUser() returned null.");
                }
            }
            catch (Exception ex)
            {
                Logger.InfoForce("SearchForUser: exception 'SearchForFMUser' ID: [{0}] [{1}]", filter, ex.Message);
            }

            return user;
        }

        private FMObject SearchForObject(string filter, FMUserManagementService srv, FMSearchType searchType = FMSearchType.ObjectGuid)
        {
            FMObject obj = null;
            try
            {
                obj = srv.SearchForFMObject(searchType, filter);

                // Like SearchForUser, failures are logged at info level and become null, never an
                // exception.
                if (obj == null)
                {
                    throw new Exception("SearchForObject() returned null.");
                }
            }
            catch (Exception ex)
            {
                Logger.InfoForce("SearchForObject: exception 'SearchForObject' ID: [{0}] [{1}]", filter, ex.Message);
            }

            return obj;
        }

        /// <summary>
        /// load the users that have already been migrate (in case we're running this on the same environment more than once)
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public List<string> LoadAlreadyMigratedUsers(OleDbConnection db)
        {
            var result = new List<string>();

            // check if the table exists. 
            bool migrationTableExists = db.GetSchema("Tables", new string[4] { null, null, "TB_MIGRATION_TABLE", "TABLE" }).Rows.Count > 0;

            // load the migration table
            if (!migrationTableExists)
            {
                Logger.InfoForce("FMRules: [TB_MIGRATION_TABLE] does not exist creating it.");

                using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE TB_MIGRATION_TABLE(id Text)", db))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                Logger.InfoForce("FMRules: [TB_MIGRATION_TABLE] exists.");
            }
            // get all the user ids that are configured in the database
            using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM TB_MIGRATION_TABLE", db))
            {
                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    string id;

                    while (reader.Read())
                    {
                        id = reader.GetDBValue<string>("id");

                        // Blank IDs are dropped and others trimmed. The lookup against these is a
                        // case-sensitive List.Contains, so IDs must match exactly apart from
                        // surrounding spaces.
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            result.Add(id.Trim());
                        }
                    }
                }
            }

            return result;
        }

        public void InsertUserID(string id, OleDbConnection db)
        {
            string sql = "INSERT INTO TB_MIGRATION_TABLE ([id]) VALUES (?)";

            Logger.InfoForce("FMRules::InsertUserID: Insert UserID [{0}", id);

            try
            {
                using (OleDbCommand cmd = new OleDbCommand(sql, db))
                {
                    // A null id is stored as DBNull; insert errors are only logged, so the user
                    // will be migrated again on the next run.
                    cmd.Parameters.AddWithValue("@id", (object)id ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FMRules::UpdadateUserIDs::Exception:", ex);
            }
        }

        /// <summary>
        /// Given a reader from a USERTABLE, return a new FMUser. 
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private FMUserEx ParseUserFromReader(OleDbDataReader reader, out string id)
        {
            id = reader.GetDBValue<string>("ID");
            // map database to fmuser object.
            string mail = reader.GetDBValue<string>("mail");
            string cn = reader.GetDBValue<string>("cn");
            string landetroWindowsAccount = reader.GetDBValue<string>("landetroWindowsAccount");
            string givenName = reader.GetDBValue<string>("givenName");
            string sn = reader.GetDBValue<string>("sn");
            string company = reader.GetDBValue<string>("company");
            string department = reader.GetDBValue<string>("department");
            string telephoneNumber = reader.GetDBValue<string>("telephoneNumber");
            string landetroInternetMail = reader.GetDBValue<string>("landetroInternetMail");
            string facsimileTelephoneNumber = reader.GetDBValue<string>("facsimileTelephoneNumber");
            string landetroCustomFlags = reader.GetDBValue<string>("landetroCustomFlags");
            string mobile = reader.GetDBValue<string>("mobile");

            string password = reader.GetDBValue<string>("landetroPassword");

            var result = new FMUserEx();

            // map all
            result.EmailAddress = mail;

            result.LastName = sn;

            // The cn column fills both the user name and the display name; the landetro-prefixed
            // account and mail columns are read but not mapped.
            result.UserName = cn;
            result.DisplayName = cn;

            result.FirstName = givenName;
            result.Phone = telephoneNumber;
            result.Fax = facsimileTelephoneNumber;
            result.Company = company;
            result.Department = department;
            result.Mobile = mobile;
            // if no password is provided for the user, we generate a random one
            result.Password = string.IsNullOrWhiteSpace(password) ? Guid.NewGuid().ToString() : password;

            // Every migrated SMTP user gets a password that never expires.
            result.PasswordNeverExpires = true;

            return result;
        }
    }    
}
