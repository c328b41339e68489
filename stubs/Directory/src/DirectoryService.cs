// Stand-in for the maker's separate directory server (the LANDETRO/TALNOVO directory), not the real thing.
// It implements 029's IManagement and ISecurity over the file store of DirectoryStore.cs; the attendant
// publishes it over WCF. Every operation loads <root>directory.xml under one static lock and saves it
// after a change, so the instances published for the two contracts share one directory.
//
// Password policy (ValidatePassword, also applied by AddUser, UpdateUser and every reset):
//   fewer than 8 characters (or none)   -> PasswordTooShort
//   more than 128 characters            -> PasswordTooLong
//   no letter or no digit               -> PasswordNotComplexEnough
//   otherwise                           -> PasswordValid
// Passwords are kept as salted SHA-256 hashes. Reset tokens are random, used once, and expire after 24 hours.
// Guids are returned in the native form (32 hex digits, Guid.ToByteArray order); guids given to the
// service may be native or any form Guid.TryParse reads (e.g. hyphenated).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LANDETRO.Directory.API;
using LANDETRO.Directory.Base;
using LANDETRO.Directory.Base.Data;
using LANDETRO.Directory.Data;
using LANDETRO.Directory.Security;

namespace Directory.StandIn
{
    /// <summary>
    /// The directory service: users, groups and their memberships, passwords and reset tokens.
    /// Errors reach the client as FaultException&lt;LANDETRODirectoryException&gt;.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [SessionLimit]
    public class DirectoryService : IManagement, ISecurity
    {
        /// <summary>The name of the group returned by GetLANDETROAdminGroup.</summary>
        public const string AdminGroupName = "LANDETRO Administrators";

        private static readonly object Sync = new object();
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(24);

        #region Users
        /// <summary>Adds the user under a new guid and returns that guid in native form.</summary>
        public string AddUser(User user)
        {
            return AddUserWithGroups(user, null);
        }

        /// <summary>Adds the user and makes it a member of each of the given groups.</summary>
        public string AddUserWithGroups(User user, string[] groupsGuids)
        {
            return Change(s =>
            {
                if (user == null || string.IsNullOrWhiteSpace(user.Username))
                {
                    throw Fault(LANDETRODirectoryError.NullValueProvided);
                }

                if (ByName(s, user.Username) != null)
                {
                    throw Fault(LANDETRODirectoryError.FailedToCreateUser);
                }

                List<GroupRecord> groups = (groupsGuids ?? new string[0]).Select(g => FindGroup(s, g)).ToList();
                UserRecord record = new UserRecord { User = user };
                SetPassword(record, user.Password);
                user.ObjectGuid = DirectoryStore.ToNative(Guid.NewGuid());
                s.Users.Add(record);
                groups.ForEach(g => g.Members.Add(user.ObjectGuid));
                return user.ObjectGuid;
            });
        }

        /// <summary>Replaces the fields of the user with the given guid; sets its password when one is given.</summary>
        public void UpdateUser(User user)
        {
            Change(s =>
            {
                if (user == null || string.IsNullOrWhiteSpace(user.Username))
                {
                    throw Fault(LANDETRODirectoryError.NullValueProvided);
                }

                UserRecord record = FindUser(s, user.ObjectGuid);
                UserRecord other = ByName(s, user.Username);
                if (other != null && other != record)
                {
                    throw Fault(LANDETRODirectoryError.FailedToUpdateItem);
                }

                if (!string.IsNullOrEmpty(user.Password))
                {
                    SetPassword(record, user.Password);
                }

                user.Password = null;
                user.ObjectGuid = record.User.ObjectGuid;
                record.User = user;
                return true;
            });
        }

        /// <summary>Deletes the user and its memberships.</summary>
        public void DeleteUser(string userGuid)
        {
            Change(s =>
            {
                UserRecord record = FindUser(s, userGuid);
                s.Users.Remove(record);
                s.Groups.ForEach(g => g.Members.Remove(record.User.ObjectGuid));
                return true;
            });
        }

        /// <summary>The user with the given guid.</summary>
        public User GetUser(string userGuid)
        {
            return Read(s => FindUser(s, userGuid).User);
        }

        /// <summary>The users whose username starts with the given text (case-insensitive); all for null or empty.</summary>
        public List<User> GetAllUsers(string startsWith)
        {
            return Read(s => s.Users.Where(u => StartsWith(u.User.Username, startsWith)).Select(u => u.User).ToList());
        }

        /// <summary>Clears the locked flag of the user.</summary>
        public void UnlockAccount(string userGuid)
        {
            Change(s =>
            {
                FindUser(s, userGuid).User.IsLocked = false;
                return true;
            });
        }
        #endregion

        #region Passwords
        /// <summary>Sets the new password if the old one is right; false if it is not.</summary>
        public bool ResetPassword(string userName, string oldPassword, string newPassword)
        {
            return Change(s =>
            {
                UserRecord record = ByNameOrFault(s, userName);
                if (!record.CheckPassword(oldPassword))
                {
                    return false;
                }

                SetPassword(record, newPassword);
                record.User.PasswordMustBeChanged = false;
                return true;
            });
        }

        /// <summary>Sets the new password without the old one.</summary>
        public bool ResetPasswordElevated(string userName, string newPassword)
        {
            return Change(s =>
            {
                SetPassword(ByNameOrFault(s, userName), newPassword);
                return true;
            });
        }

        /// <summary>Makes a new random reset token for the user, replacing any earlier one.</summary>
        public ResetPassword GenerateResetToken(string username)
        {
            return Change(s =>
            {
                UserRecord record = ByNameOrFault(s, username);
                record.Token = string.Concat(UserRecord.RandomBytes(16).Select(b => b.ToString("x2")));
                record.TokenCreated = DateTime.UtcNow;
                return new ResetPassword(record.User.Username, record.Token, record.User.DisplayName, record.User.EmailAddress);
            });
        }

        /// <summary>Sets the new password if the token is the user's pending one; the token is used up.</summary>
        public bool ValidateResetToken(string username, string token, string newPassword)
        {
            return Change(s =>
            {
                UserRecord record = ByNameOrFault(s, username);
                if (string.IsNullOrEmpty(record.Token) || record.Token != token)
                {
                    return false;
                }

                if (record.TokenCreated + TokenLifetime < DateTime.UtcNow)
                {
                    throw Fault(LANDETRODirectoryError.TokenExpired);
                }

                SetPassword(record, newPassword);
                record.Token = null;
                return true;
            });
        }

        /// <summary>Checks the password against the policy at the top of this file.</summary>
        public PasswordValidation ValidatePassword(string password)
        {
            if (password == null || password.Length < 8)
            {
                return PasswordValidation.PasswordTooShort;
            }

            if (password.Length > 128)
            {
                return PasswordValidation.PasswordTooLong;
            }

            return password.Any(char.IsLetter) && password.Any(char.IsDigit) ? PasswordValidation.PasswordValid : PasswordValidation.PasswordNotComplexEnough;
        }
        #endregion

        #region Groups
        /// <summary>Adds the group under a new guid and returns that guid in native form.</summary>
        public string AddGroup(Group group)
        {
            return Change(s =>
            {
                if (group == null || string.IsNullOrWhiteSpace(group.Name))
                {
                    throw Fault(LANDETRODirectoryError.NullValueProvided);
                }

                if (GroupByName(s, group.Name) != null)
                {
                    throw Fault(LANDETRODirectoryError.FailedToAddItem);
                }

                group.ObjectGuid = DirectoryStore.ToNative(Guid.NewGuid());
                s.Groups.Add(new GroupRecord { Group = group, Members = new List<string>() });
                return group.ObjectGuid;
            });
        }

        /// <summary>Replaces the fields of the group with the given guid; its members stay.</summary>
        public void UpdateGroup(Group group)
        {
            Change(s =>
            {
                if (group == null || string.IsNullOrWhiteSpace(group.Name))
                {
                    throw Fault(LANDETRODirectoryError.NullValueProvided);
                }

                GroupRecord record = FindGroup(s, group.ObjectGuid);
                GroupRecord other = GroupByName(s, group.Name);
                if (other != null && other != record)
                {
                    throw Fault(LANDETRODirectoryError.FailedToUpdateItem);
                }

                group.ObjectGuid = record.Group.ObjectGuid;
                record.Group = group;
                return true;
            });
        }

        /// <summary>Deletes the group and its memberships in other groups.</summary>
        public void DeleteGroup(string groupGuid)
        {
            Change(s =>
            {
                GroupRecord record = FindGroup(s, groupGuid);
                s.Groups.Remove(record);
                s.Groups.ForEach(g => g.Members.Remove(record.Group.ObjectGuid));
                return true;
            });
        }

        /// <summary>The group with the given guid.</summary>
        public Group GetGroup(string groupGuid)
        {
            return Read(s => FindGroup(s, groupGuid).Group);
        }

        /// <summary>The groups whose name starts with the given text (case-insensitive); all for null or empty.</summary>
        public List<Group> GetAllGroups(string startsWith)
        {
            return Read(s => s.Groups.Where(g => StartsWith(g.Group.Name, startsWith)).Select(g => g.Group).ToList());
        }

        /// <summary>The group named "LANDETRO Administrators", created when missing.</summary>
        public Group GetLANDETROAdminGroup()
        {
            return Change(s =>
            {
                GroupRecord admins = GroupByName(s, AdminGroupName);
                if (admins == null)
                {
                    Group group = new Group { Name = AdminGroupName, DisplayName = AdminGroupName, ObjectGuid = DirectoryStore.ToNative(Guid.NewGuid()) };
                    admins = new GroupRecord { Group = group, Members = new List<string>() };
                    s.Groups.Add(admins);
                }

                return admins.Group;
            });
        }

        /// <summary>The groups the user is a direct member of.</summary>
        public List<Group> GetAllGroupsForUser(string userGuid)
        {
            return Read(s => GroupsOf(s, FindUser(s, userGuid).User.ObjectGuid, false).Select(g => g.Group).ToList());
        }

        /// <summary>The users that are direct members of the group.</summary>
        public List<User> GetAllUsersInGroup(string groupGuid)
        {
            return Read(s =>
            {
                GroupRecord group = FindGroup(s, groupGuid);
                return s.Users.Where(u => group.Members.Contains(u.User.ObjectGuid)).Select(u => u.User).ToList();
            });
        }

        /// <summary>The users and groups that are direct members of the group.</summary>
        public List<LANDETROEntry> GetAllItemsInGroup(string groupGuid)
        {
            return Read(s =>
            {
                GroupRecord group = FindGroup(s, groupGuid);
                IEnumerable<LANDETROEntry> users = s.Users.Where(u => group.Members.Contains(u.User.ObjectGuid)).Select(u => (LANDETROEntry)u.User);
                return users.Concat(s.Groups.Where(g => group.Members.Contains(g.Group.ObjectGuid)).Select(g => g.Group)).ToList();
            });
        }

        /// <summary>Makes the user or group a member of the group; a group may not end up inside itself.</summary>
        public void AddItemToGroup(string itemGuid, string groupGuid)
        {
            Change(s =>
            {
                GroupRecord group = FindGroup(s, groupGuid);
                string item = FindEntry(s, itemGuid);
                if (item == group.Group.ObjectGuid || GroupsOf(s, group.Group.ObjectGuid, true).Any(g => g.Group.ObjectGuid == item))
                {
                    throw Fault(LANDETRODirectoryError.RecursiveNestingNotAllowed);
                }

                if (!group.Members.Contains(item))
                {
                    group.Members.Add(item);
                }

                return true;
            });
        }

        /// <summary>Removes the user or group from the group.</summary>
        public void RemoveItemFromGroup(string itemGuid, string groupGuid)
        {
            Change(s =>
            {
                if (!FindGroup(s, groupGuid).Members.Remove(DirectoryStore.ToNative(itemGuid)))
                {
                    throw Fault(LANDETRODirectoryError.EntryNotFound);
                }

                return true;
            });
        }
        #endregion

        #region Versions and addresses
        /// <summary>The version of the store's schema: 1.</summary>
        public int GetSchemaVersion()
        {
            return 1;
        }

        /// <summary>The version of this API: "1.0".</summary>
        public string GetAPIVersion()
        {
            return "1.0";
        }

        /// <summary>No web site: an empty string.</summary>
        public string GetTALNOVOWebsiteAddress()
        {
            return string.Empty;
        }

        /// <summary>No LDAP server: an empty string.</summary>
        public string GetLDAPUrl()
        {
            return string.Empty;
        }

        /// <summary>No LDAP server: an empty string.</summary>
        public string GetLDAPBaseUrl()
        {
            return string.Empty;
        }
        #endregion

        #region ISecurity
        /// <summary>Whether the username (case-insensitive) and password match an account that is neither locked nor expired.</summary>
        public bool ValidateCredentials(string username, string password)
        {
            return Read(s =>
            {
                UserRecord record = ByName(s, username);
                return record != null && !record.User.IsLocked && !record.User.IsExpired && record.CheckPassword(password);
            });
        }

        /// <summary>
        /// A principal for the user, authenticated through ValidateCredentials, with the names of its
        /// groups (nested included) as roles, plus LANDETROAdministrator for the administrators
        /// group. A wrong user or password, a locked or an expired account give an unauthenticated
        /// identity whose Error tells why.
        /// </summary>
        public TALNOVOPrincipal Authenticate(string username, string password)
        {
            UserRecord record = null;
            List<string> roles = null;
            lock (Sync)
            {
                DirectoryStore s = DirectoryStore.Load();
                record = ByName(s, username);
                if (record != null)
                {
                    roles = GroupsOf(s, record.User.ObjectGuid, true).Select(g => g.Group.Name).ToList();
                }
            }

            LANDETRODirectoryError error = record == null || !record.CheckPassword(password) ? LANDETRODirectoryError.AuthenticationFailed
                : record.User.IsLocked ? LANDETRODirectoryError.UserLockedOut
                : record.User.IsExpired ? LANDETRODirectoryError.UserExpired : LANDETRODirectoryError.Empty;
            if (error != LANDETRODirectoryError.Empty)
            {
                return new TALNOVOPrincipal(new TALNOVOIdentity(username, new TALNOVOError(error)), new List<string>());
            }

            if (roles.Contains(AdminGroupName))
            {
                roles.Add(LANDETRORoles.LANDETROAdmin);
            }

            User user = record.User;
            return new TALNOVOPrincipal(new TALNOVOIdentity(user.Username, password, user.DisplayName, user.ObjectGuid, user.EmailAddress, this), roles);
        }
        #endregion

        #region Private Methods
        private static T Read<T>(Func<DirectoryStore, T> read)
        {
            lock (Sync)
            {
                return read(DirectoryStore.Load());
            }
        }

        /// <summary>Runs the change on the loaded store and saves it; a fault leaves the file as it was.</summary>
        private static T Change<T>(Func<DirectoryStore, T> change)
        {
            lock (Sync)
            {
                DirectoryStore store = DirectoryStore.Load();
                T result = change(store);
                store.Save();
                return result;
            }
        }

        private static FaultException<LANDETRODirectoryException> Fault(LANDETRODirectoryError error)
        {
            return new FaultException<LANDETRODirectoryException>(new LANDETRODirectoryException(error), new FaultReason(error.ToString()));
        }

        private void SetPassword(UserRecord record, string password)
        {
            PasswordValidation result = ValidatePassword(password);
            if (result != PasswordValidation.PasswordValid)
            {
                throw new FaultException<LANDETRODirectoryException>(new LANDETRODirectoryException(result), new FaultReason(result.ToString()));
            }

            record.SetPassword(password);
            record.User.Password = null;
        }

        private static bool StartsWith(string name, string prefix)
        {
            return string.IsNullOrEmpty(prefix) || (name ?? string.Empty).StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        private static UserRecord ByName(DirectoryStore s, string username)
        {
            return s.Users.FirstOrDefault(u => string.Equals(u.User.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        private static UserRecord ByNameOrFault(DirectoryStore s, string username)
        {
            UserRecord record = ByName(s, username);
            if (record == null)
            {
                throw Fault(LANDETRODirectoryError.UserNotFound);
            }

            return record;
        }

        private static GroupRecord GroupByName(DirectoryStore s, string name)
        {
            return s.Groups.FirstOrDefault(g => string.Equals(g.Group.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The native form of a guid given to the service; a fault when it is empty or malformed.</summary>
        private static string Native(string guid)
        {
            string native = DirectoryStore.ToNative(guid);
            if (native == null)
            {
                throw Fault(string.IsNullOrWhiteSpace(guid) ? LANDETRODirectoryError.NullValueProvided : LANDETRODirectoryError.InvalidData);
            }

            return native;
        }

        private static UserRecord FindUser(DirectoryStore s, string guid)
        {
            string native = Native(guid);
            UserRecord record = s.Users.FirstOrDefault(u => u.User.ObjectGuid == native);
            if (record == null)
            {
                throw Fault(LANDETRODirectoryError.UserNotFound);
            }

            return record;
        }

        private static GroupRecord FindGroup(DirectoryStore s, string guid)
        {
            string native = Native(guid);
            GroupRecord record = s.Groups.FirstOrDefault(g => g.Group.ObjectGuid == native);
            if (record == null)
            {
                throw Fault(LANDETRODirectoryError.GroupNotFound);
            }

            return record;
        }

        /// <summary>The native guid of the user or group with the given guid.</summary>
        private static string FindEntry(DirectoryStore s, string guid)
        {
            string native = Native(guid);
            if (!s.Users.Any(u => u.User.ObjectGuid == native) && !s.Groups.Any(g => g.Group.ObjectGuid == native))
            {
                throw Fault(LANDETRODirectoryError.EntryNotFound);
            }

            return native;
        }

        /// <summary>The groups that hold the entry directly, or also through other groups when nested.</summary>
        private static List<GroupRecord> GroupsOf(DirectoryStore s, string native, bool nested)
        {
            List<GroupRecord> found = new List<GroupRecord>();
            Queue<string> members = new Queue<string>(new[] { native });
            while (members.Count > 0)
            {
                string member = members.Dequeue();
                foreach (GroupRecord group in s.Groups.Where(g => g.Members.Contains(member) && !found.Contains(g)))
                {
                    found.Add(group);
                    if (nested)
                    {
                        members.Enqueue(group.Group.ObjectGuid);
                    }
                }
            }

            return found;
        }
        #endregion
    }
}
