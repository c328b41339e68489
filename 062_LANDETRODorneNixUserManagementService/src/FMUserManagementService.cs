using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Xml.Linq;
using LANDETRO.Common.Logging;
using LANDETRO.Common.UserManagement;
using LANDETRO.Common.UserManagement.AD;
using LANDETRO.Common.UserManagement.TALNOVO;
using LANDETRO.Common.WCF.Base;
using LANDETRO.Directory.API;
using LANDETRO.Directory.Data;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities;
using PermissionStore = LANDETRO.Common.UserManagement.UserManagement;

namespace LANDETRO.DorneNix.UserManagement.Service
{
    /// <summary>
    /// The DorneNix user management: users and groups come from the directory that the registry's
    /// UserMode selects (Active Directory, or else the embedded directory reached through
    /// TalnoVoManagement), their DorneNix permissions from the permission store in usrmng.fdb.
    /// Objects are known by their hyphenated object guid (or an AD Sid); a failure is reported as a
    /// FaultException of FMUserManagementException.
    /// </summary>
    public class FMUserManagementService : IFMUserManagement
    {
        #region Constants

        /// <summary>
        /// The product, company and root hierarchy level that usrmng.sql of this part creates.
        /// </summary>
        public const string ProductId = "{6F1C3A52-9B0E-4D8A-A5C7-2E4B8D01F3A9}";
        public const string CompanyId = "{0B7E2D94-3C51-4A6F-8E29-D5A1C7F40B63}";
        public const string RootHierarchyId = "{C4A9E1F7-5D28-4B03-9F6E-81B2A7D3C05E}";

        private const string WelcomeTemplate = "welcome_user.eml";
        private const string ResetPasswordTemplate = "reset_password.eml";

        #endregion

        #region Variables

        private readonly ILogger _log = LogManager.GetLogger("UserManagement.Service");
        private readonly PermissionStore store = new PermissionStore();
        private readonly TalnoVoManagement talnovo = new TalnoVoManagement();
        private readonly DSType dsType;

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the directory type from the registry and opens the permission store.
        /// </summary>
        /// <exception cref="FaultException{FMUserManagementException}">The permission store can't be opened.</exception>
        public FMUserManagementService()
        {
            // The registry value is cast through int, so both enums must keep the same numbers.
            dsType = (DSType)(int)FMDirectory.DSType;

            // A permission store that can't be opened stops construction, so no instance exists
            // without a store.
            if (!store.Init(DatabaseType.Firebird, DorneNixConfiguration.GetUserManagementConnection().ConnectionString))
            {
                throw Fault("The user management database could not be opened.", FMUserManagementException.INIT_FAILED);
            }
        }

        #endregion

        #region General Methods

        /// <summary>
        /// Nothing is held between calls: every call opens and closes what it uses.
        /// </summary>
        public void CleanUp()
        {
        }

        public DSType GetDirectoryServiceType()
        {
            return dsType;
        }

        /// <summary>
        /// True when the attendant's settings publish the embedded directory (its IManagement contract).
        /// </summary>
        public bool IsLandetroDirectoryInstalled()
        {
            string settingsFile = FMDirectory.GetRootDirectory() + "asettings.xml";
            // A missing file means not installed. An element counts only when its Enabled
            // attribute is true and its Contract names IManagement.
            return File.Exists(settingsFile) && XDocument.Load(settingsFile).Root.Elements()
                .Any(e => (bool?)e.Attribute("Enabled") == true && (string)e.Element("Contract") == typeof(IManagement).FullName);
        }

        #endregion

        #region Permissions

        public FMObject AddFMObject(string objectId, FMPermissionSet permissionSet)
        {
            // The object must exist in the directory. The id stored is the directory's own guid,
            // not the caller's text.
            AdObject entry = FindRequired(objectId);
            string id = entry.ObjectGuid;

            // The object is created under the root hierarchy only when the store lacks it, so
            // adding to an existing object keeps its place.
            if (store.GetObject(id) == null)
            {
                ObjectEntry objectEntry = new ObjectEntry { Id = id, HierarchyId = RootHierarchyId, ObjectType = entry.ObjectType };
                if (string.IsNullOrEmpty(store.CreateObject(objectEntry)))
                {
                    throw Fault("The object could not be added: " + id, FMUserManagementException.FAIL);
                }
            }

            // The set is added to the permissions the object already holds. For example, holding
            // 0x1 and adding 0x4 leaves 0x5.
            SetPermissions(id, GetFMObjectPermissions(id) | (FMPermissions)permissionSet);
            return ToFMObject(entry, false);
        }

        public void RemoveFMObject(string objectId)
        {
            // Only the permission store is touched; the directory object remains.
            if (!store.DeleteObject(NormalizeId(objectId)))
            {
                throw Fault("The object could not be removed: " + objectId, FMUserManagementException.FAIL);
            }
        }

        public void RemoveFMObjectPermission(string objectId, FMPermissionSet permissionSet)
        {
            string id = NormalizeId(objectId);
            if (store.GetObject(id) == null)
            {
                throw Fault("The object is not a DorneNix object: " + objectId, FMUserManagementException.OBJECT_NOTFOUND);
            }

            // Only the bits of the set are cleared. For example, 0x7 less 0x2 leaves 0x5.
            SetPermissions(id, GetFMObjectPermissions(id) & ~(FMPermissions)permissionSet);
        }

        public FMPermissions GetFMObjectEffectivePermissions(string objectId)
        {
            string id = NormalizeId(objectId);
            // Effective permissions combine the object's own with those of every group it is in,
            // nested groups included.
            return (FMPermissions)store.GetEffectivePermissions(ProductId, id, GroupsOf(id).Select(g => g.ObjectGuid).ToList());
        }

        public FMPermissions GetFMObjectPermissions(string objectId)
        {
            return (FMPermissions)store.GetNativePermissions(ProductId, NormalizeId(objectId));
        }

        public FMPermissions GetFMObjectPermissionsEx(string objectId, FMGroup[] memberOfs)
        {
            // The groups come from the caller and are not looked up in the directory. A null list
            // counts as no groups.
            List<string> groups = (memberOfs ?? new FMGroup[0]).Select(g => NormalizeId(g.ObjectGuid)).ToList();
            return (FMPermissions)store.GetEffectivePermissions(ProductId, NormalizeId(objectId), groups);
        }

        #endregion

        #region Objects

        public FMObject GetFMObject(string objectId)
        {
            return ToFMObject(FindRequired(objectId), false);
        }

        public FMObject SearchForFMObject(FMSearchType searchType, string filter)
        {
            return Search(searchType, filter, false);
        }

        /// <summary>
        /// As SearchForFMObject, but a user comes back as an FMUserEx with its account state.
        /// </summary>
        public FMObject SearchForFMObjectEx(FMSearchType searchType, string filter)
        {
            return Search(searchType, filter, true);
        }

        public FMUser GetFMUser(string userId)
        {
            // A group's id gives an INVALIDARG fault, and an unknown id gives OBJECT_NOTFOUND.
            return RequireUser(GetFMObject(userId), userId);
        }

        public FMUser SearchForFMUser(FMSearchType searchType, string filter)
        {
            // Unlike GetFMUser, a matching group or no match comes back as null rather than a
            // fault.
            return Search(searchType, filter, false) as FMUser;
        }

        public FMUser SearchForFMUserEx(FMSearchType searchType, string filter)
        {
            return Search(searchType, filter, true) as FMUser;
        }

        public FMObject[] GetAllFMObjects()
        {
            return StoreObjects(p => true).ToArray();
        }

        public FMUser[] GetAllFMUsers(bool resolveGroups)
        {
            return Users(StoreObjects(p => true), resolveGroups);
        }

        public FMGroup[] GetAllFMGroups(bool resolveGroups)
        {
            return Groups(StoreObjects(p => true), resolveGroups);
        }

        /// <summary>
        /// The objects that hold every permission of the set themselves.
        /// </summary>
        public FMObject[] GetFMObjects(FMPermissionSet permissionSet)
        {
            FMPermissions set = (FMPermissions)permissionSet;
            // Every bit of the set must be present, so an empty set matches every object.
            return StoreObjects(p => (p & set) == set).ToArray();
        }

        /// <summary>
        /// The users that hold the set, with resolveGroups also the users in the groups that hold it.
        /// </summary>
        public FMUser[] GetFMUsers(FMPermissionSet permissionSet, bool resolveGroups)
        {
            return Users(GetFMObjects(permissionSet), resolveGroups);
        }

        public FMGroup[] GetFMGroups(FMPermissionSet permissionSet, bool resolveGroups)
        {
            return Groups(GetFMObjects(permissionSet), resolveGroups);
        }

        public int GetFMObjectCount(FMPermissionSet permissionSet)
        {
            return GetFMObjects(permissionSet).Length;
        }

        public int GetFMUserCount(FMPermissionSet permissionSet, bool resolveGroups)
        {
            return GetFMUsers(permissionSet, resolveGroups).Length;
        }

        /// <summary>
        /// The ids of the objects that match the filter (the directory records carry no Sid).
        /// </summary>
        public string[] GetFMObjectSid(FMSearchType searchType, string filter)
        {
            // Every match is returned, not only the first. An ObjectSid filter is compared against
            // the guid.
            return AllEntries().Where(o => Matches(o, searchType, filter)).Select(o => o.ObjectGuid).ToArray();
        }

        /// <summary>
        /// The users in the group and in the groups nested in it.
        /// </summary>
        public FMUser[] GetFMGroupUsers(string groupId)
        {
            // Nested groups are walked; a user's id gives just that user.
            return Users(new[] { GetFMObject(groupId) }, true);
        }

        public FMGroup[] GetFMGroupGroups(string groupId)
        {
            string id = NormalizeId(groupId);
            // The walk includes the group itself, which is removed by comparing with the
            // normalized id.
            return Groups(new[] { GetFMObject(id) }, true).Where(g => g.ObjectGuid != id).ToArray();
        }

        public FMGroup[] GetFMObjectMemberOf(string objectId)
        {
            return GroupsOf(NormalizeId(objectId)).Select(g => (FMGroup)ToFMObject(g, false)).ToArray();
        }

        #endregion

        #region Utilities

        public bool SendWelcomeEmailUsingId(string userId)
        {
            return SendWelcomeEmail(GetFMUser(userId));
        }

        public bool SendWelcomeEmail(FMObject user)
        {
            FMUser fmUser = user as FMUser;
            StringDictionary values = new StringDictionary();
            values["name"] = user.CommonName;
            values["email"] = user.EmailAddress;
            values["description"] = user.Description ?? string.Empty;
            values["username"] = fmUser == null ? user.CommonName : fmUser.UserName;
            return Queue(WelcomeTemplate, values);
        }

        public string CreateFMUser(FMUserEx user, FMPermissionSet defaultPermissionSet)
        {
            // The user is always created in the embedded directory, whatever UserMode selects.
            string guid = talnovo.CreateUser(ToAdUserEx(user));
            if (string.IsNullOrEmpty(guid))
            {
                throw Fault("The user could not be created: " + user.UserName, FMUserManagementException.FAIL);
            }

            AddFMObject(guid, defaultPermissionSet);
            return guid;
        }

        /// <summary>
        /// Creates the user as CreateFMUser does and adds it to the directory's administrators group.
        /// </summary>
        public string CreateTALNOVOAdministrator(FMUserEx user, FMPermissionSet defaultPermissionSet)
        {
            string guid = CreateFMUser(user, defaultPermissionSet);
            // The administrators group's guid arrives in native form and is converted before
            // TalnoVoManagement receives it.
            string adminGroup = CallDirectory(d => d.GetLANDETROAdminGroup()).ObjectGuid.NativeGuidToGuid();
            if (!talnovo.AddMemberToGroup(adminGroup, guid))
            {
                throw Fault("The user could not be made an administrator: " + user.UserName, FMUserManagementException.FAIL);
            }

            return guid;
        }

        public void UpdateFMUser(FMUserEx user)
        {
            if (!talnovo.UpdateUser(ToAdUserEx(user)))
            {
                throw Fault("The user could not be updated: " + user.ObjectGuid, FMUserManagementException.FAIL);
            }
        }

        /// <summary>
        /// Deletes the user from the embedded directory and drops its DorneNix permissions.
        /// </summary>
        public void DeleteFMUser(string userId)
        {
            string id = NormalizeId(userId);
            // The directory delete comes first, and the permissions go only when it succeeded. A
            // user with no store entry is not an error.
            if (!talnovo.DeleteUser(id))
            {
                throw Fault("The user could not be deleted: " + userId, FMUserManagementException.FAIL);
            }

            if (store.GetObject(id) != null)
            {
                store.DeleteObject(id);
            }
        }

        public FMUserEx GetFMUserEx(string userId)
        {
            // The extended conversion fills the account-state fields of FMUserEx.
            return (FMUserEx)RequireUser(ToFMObject(FindRequired(userId), true), userId);
        }

        #endregion

        #region Embedded directory

        public FMUserEx[] GetAllTALNOVOUsers()
        {
            return talnovo.GetUsers(null).Select(u => (FMUserEx)ToFMObject(u, true)).ToArray();
        }

        public FMGroup[] GetAllTALNOVOGroups()
        {
            return talnovo.GetGroups(null).Select(g => (FMGroup)ToFMObject(g, false)).ToArray();
        }

        #endregion

        #region Authentication

        /// <summary>
        /// Checks the credentials (the user name or the e-mail address) against the directory. The
        /// identity of a known user carries its effective permissions; a wrong user name or password
        /// gives an identity that is not authenticated.
        /// </summary>
        public FMPrincipal Authenticate(string username, string password)
        {
            // An e-mail address is turned into its user name before either directory checks it.
            string name = LoginName(username);
            string guid = null;
            if (IsActiveDirectory)
            {
                // In Active Directory the account is looked up by name after the check to get its
                // guid. If that lookup finds nothing, the login counts as not authenticated.
                AdObject user = ActiveDirectory.ValidateCredentials(name, password) ? FindEntry(FMSearchType.UserName, name) : null;
                guid = user == null ? null : user.ObjectGuid;
            }
            else
            {
                IPrincipal principal = talnovo.Authenticate(name, password);
                TALNOVOIdentity identity = principal == null ? null : principal.Identity as TALNOVOIdentity;
                // The embedded directory's guid is normalized to the store's form before the
                // lookups below.
                guid = identity == null || !identity.IsAuthenticated ? null : NormalizeId(identity.Guid);
            }

            if (guid == null)
            {
                _log.WarnFormat("Authenticate: '{0}' was not authenticated", username);
                return new FMPrincipal(new FMIdentity(false));
            }

            FMUser fmUser = GetFMUser(guid);
            // The identity carries the effective permissions, groups included, and always the
            // NotSet licence.
            FMIdentity fmIdentity = new FMIdentity(true, fmUser.UserName, guid, fmUser.EmailAddress, GetFMObjectEffectivePermissions(guid), License);
            return new FMPrincipal(fmIdentity);
        }

        public bool ValidateCredentials(string username, string password)
        {
            string name = LoginName(username);
            return IsActiveDirectory ? ActiveDirectory.ValidateCredentials(name, password) : talnovo.ValidateCredentials(name, password);
        }

        public PasswordValidation ValidatPassword(string password)
        {
            // Both enums carry the same numbers.
            return (PasswordValidation)(int)talnovo.ValidatePassword(password);
        }

        public bool ResetPassword(string userName, string oldPassword, string newPassword)
        {
            return talnovo.ResetPassword(LoginName(userName), oldPassword, newPassword);
        }

        public void ResetPasswordElevated(string userName, string newPassword)
        {
            if (!talnovo.ResetPasswordElevated(LoginName(userName), newPassword))
            {
                throw Fault("The password could not be set: " + userName, FMUserManagementException.FAIL);
            }
        }

        /// <summary>
        /// Mails the user a token with which SetPasswordBytoken sets a new password.
        /// </summary>
        public bool ResetPasswordByMail(string userName)
        {
            // An unknown user gives null, reported as false rather than a fault.
            LANDETRO.Directory.Base.Data.ResetPassword reset = talnovo.GenerateResetToken(LoginName(userName));
            if (reset == null)
            {
                return false;
            }

            StringDictionary values = new StringDictionary();
            values["name"] = reset.DisplayName;
            values["email"] = reset.PrimaryEmail;
            values["username"] = reset.Username;
            values["token"] = reset.Token;
            return Queue(ResetPasswordTemplate, values);
        }

        public bool SetPasswordBytoken(string username, string token, string newPassword)
        {
            return talnovo.ValidateResetToken(LoginName(username), token, newPassword);
        }

        #endregion

        #region Private Methods

        private bool IsActiveDirectory
        {
            get { return dsType == DSType.AD; }
        }

        /// <summary>
        /// The store holds no licence key here, so the identity's licence is not set (evaluation).
        /// </summary>
        private static FMLicense License
        {
            get { return FMLicense.NotSet; }
        }

        /// <summary>
        /// The store's form of an id: a hyphenated guid without braces, in lower case.
        /// </summary>
        private static string NormalizeId(string id)
        {
            // A 32-character id without hyphens is taken as native hex. Any other id loses
            // surrounding spaces and braces and is lower-cased, e.g. "{6F1C3A52-...}" becomes
            // "6f1c3a52-...".
            if (id != null && id.Length == 32 && !id.Contains("-"))
            {
                // The embedded directory's native form: the bytes of the guid in hex.
                return id.NativeGuidToGuid();
            }

            // A null id stays null, so the lookups that use it find nothing.
            return id == null ? null : id.Trim().Trim('{', '}').ToLowerInvariant();
        }

        /// <summary>
        /// A login given as an e-mail address is turned into the user name the directory checks.
        /// </summary>
        private string LoginName(string login)
        {
            // Only a login containing @ is looked up. An address that no user has is passed on
            // unchanged.
            if (string.IsNullOrEmpty(login) || !login.Contains("@"))
            {
                return login;
            }

            // A group found by the address is not a user, so the login is then passed on
            // unchanged.
            AdUserEx user = FindEntry(FMSearchType.EmailAddress, login) as AdUserEx;
            return user == null ? login : user.UserName;
        }

        private void SetPermissions(string id, FMPermissions permissions)
        {
            if (!store.AssignObjectPermissions(new ObjectPermissions { ProductId = ProductId, ObjectId = id, AllowedPermissions = (long)permissions }))
            {
                throw Fault("The permissions could not be saved: " + id, FMUserManagementException.FAIL);
            }
        }

        /// <summary>
        /// The objects of the store whose own permissions pass the test, as the directory knows them;
        /// an object the directory no longer has is left out.
        /// </summary>
        private List<FMObject> StoreObjects(Func<FMPermissions, bool> test)
        {
            List<FMObject> objects = new List<FMObject>();
            Dictionary<string, AdObject> directory = null;
            // Only objects of this company are read, each with a store read of its own
            // permissions.
            foreach (ObjectEntry entry in store.GetObjectsByCompany(CompanyId))
            {
                // When no object passes the test, the directory is not read at all.
                if (test((FMPermissions)store.GetNativePermissions(ProductId, entry.Id)))
                {
                    // The directory is read once, as a whole, for all the objects.
                    directory = directory ?? AllEntries().ToDictionary(o => o.ObjectGuid);
                    AdObject found;
                    // Store ids and directory guids only match when both are in the same
                    // normalized form.
                    if (directory.TryGetValue(entry.Id, out found))
                    {
                        objects.Add(ToFMObject(found, false));
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// The users among the objects; with resolveGroups also the users in the groups among them,
        /// nested groups included. Each user comes once.
        /// </summary>
        private FMUser[] Users(IEnumerable<FMObject> objects, bool resolveGroups)
        {
            return Expand(objects, resolveGroups).OfType<FMUser>().ToArray();
        }

        private FMGroup[] Groups(IEnumerable<FMObject> objects, bool resolveGroups)
        {
            return Expand(objects, resolveGroups).OfType<FMGroup>().ToArray();
        }

        private IEnumerable<FMObject> Expand(IEnumerable<FMObject> objects, bool resolveGroups)
        {
            Dictionary<string, FMObject> found = new Dictionary<string, FMObject>();
            Queue<FMObject> pending = new Queue<FMObject>(objects);
            while (pending.Count > 0)
            {
                FMObject next = pending.Dequeue();
                // Objects are keyed by guid, so a user in several groups comes once and a cycle of
                // groups ends.
                if (found.ContainsKey(next.ObjectGuid))
                {
                    continue;
                }

                found.Add(next.ObjectGuid, next);
                // Without resolveGroups the objects come back as given, less duplicates.
                if (resolveGroups && next is FMGroup)
                {
                    foreach (AdObject member in MembersOf(next.ObjectGuid))
                    {
                        pending.Enqueue(ToFMObject(member, false));
                    }
                }
            }

            return found.Values;
        }

        /// <summary>
        /// The groups the object is a member of, directly or through other groups.
        /// </summary>
        private List<AdGroup> GroupsOf(string id)
        {
            // The embedded directory's memberships are read once as a whole, while Active
            // Directory is asked for each group in turn.
            Dictionary<string, List<AdGroup>> parents = IsActiveDirectory ? null : GroupParents();
            Dictionary<string, AdGroup> groups = new Dictionary<string, AdGroup>();
            Queue<string> pending = new Queue<string>();
            pending.Enqueue(id);
            while (pending.Count > 0)
            {
                string next = pending.Dequeue();
                List<AdGroup> direct;
                if (IsActiveDirectory)
                {
                    direct = ActiveDirectory.GroupsOf(next);
                }
                else if (!parents.TryGetValue(next, out direct))
                {
                    // An id that is a member of no group ends this branch of the walk.
                    continue;
                }

                // Each group is queued only once, so nested and cyclic memberships end.
                foreach (AdGroup group in direct.Where(g => !groups.ContainsKey(g.ObjectGuid)))
                {
                    groups.Add(group.ObjectGuid, group);
                    pending.Enqueue(group.ObjectGuid);
                }
            }

            return groups.Values.ToList();
        }

        /// <summary>
        /// The groups of the embedded directory that hold each member (user or group) directly, read
        /// through one connection.
        /// </summary>
        private Dictionary<string, List<AdGroup>> GroupParents()
        {
            return CallDirectory(d =>
            {
                Dictionary<string, List<AdGroup>> parents = new Dictionary<string, List<AdGroup>>();
                foreach (Group group in d.GetAllGroups(null))
                {
                    foreach (LANDETROEntry member in d.GetAllItemsInGroup(group.ObjectGuid))
                    {
                        // Members come in native form and are keyed in the normalized form, so
                        // GroupsOf can look them up by store id.
                        string id = member.ObjectGuid.NativeGuidToGuid();
                        if (!parents.ContainsKey(id))
                        {
                            parents.Add(id, new List<AdGroup>());
                        }

                        parents[id].Add(group.ToAdGroup());
                    }
                }

                return parents;
            });
        }

        private List<AdObject> MembersOf(string groupId)
        {
            if (IsActiveDirectory)
            {
                return ActiveDirectory.MembersOf(groupId);
            }

            // The embedded directory is asked directly, through a new connection for each call.
            return CallDirectory(d => d.GetAllItemsInGroup(groupId))
                .Select(e => e is Group ? (AdObject)((Group)e).ToAdGroup() : ((User)e).ToAdUserEx()).ToList();
        }

        private AdObject Find(string id)
        {
            id = NormalizeId(id);
            if (IsActiveDirectory)
            {
                return ActiveDirectory.Find(id);
            }

            // Looked up in the lists: asking for a user by a group's id (or an unknown id) is a fault.
            return AllEntries().FirstOrDefault(o => o.ObjectGuid == id);
        }

        private AdObject FindRequired(string id)
        {
            // A null or empty id is not looked up and gives the not-found fault.
            AdObject found = string.IsNullOrEmpty(id) ? null : Find(id);
            if (found == null)
            {
                throw Fault("The directory has no object " + id, FMUserManagementException.OBJECT_NOTFOUND);
            }

            return found;
        }

        private IEnumerable<AdObject> AllEntries()
        {
            if (IsActiveDirectory)
            {
                return ActiveDirectory.All();
            }

            // Users come before groups, so a first-match search prefers a user when both match.
            return talnovo.GetUsers(null).Cast<AdObject>().Concat(talnovo.GetGroups(null));
        }

        private AdObject FindEntry(FMSearchType searchType, string filter)
        {
            return AllEntries().FirstOrDefault(o => Matches(o, searchType, filter));
        }

        private FMObject Search(FMSearchType searchType, string filter, bool extended)
        {
            AdObject found = FindEntry(searchType, filter);
            return found == null ? null : ToFMObject(found, extended);
        }

        private static bool Matches(AdObject entry, FMSearchType searchType, string filter)
        {
            AdUserEx user = entry as AdUserEx;
            AdGroup group = entry as AdGroup;
            switch (searchType)
            {
                case FMSearchType.ObjectGuid:
                case FMSearchType.ObjectSid:
                    // ObjectSid searches compare against the guid as well.
                    return entry.ObjectGuid == NormalizeId(filter);
                case FMSearchType.UserName:
                    return user != null && string.Equals(user.UserName, filter, StringComparison.OrdinalIgnoreCase);
                case FMSearchType.EmailAddress:
                    return string.Equals(entry.EmailAddress, filter, StringComparison.OrdinalIgnoreCase)
                        || (entry.ProxyAddresses != null && entry.ProxyAddresses.Contains(filter, StringComparer.OrdinalIgnoreCase));
                case FMSearchType.CommonName:
                    // A user's common name is its user name, as ToFMObject sets it.
                    return string.Equals(user != null ? user.UserName : group.CommonName, filter, StringComparison.OrdinalIgnoreCase);
                default:
                    // Every other search type compares the display name.
                    return string.Equals(entry.DisplayName, filter, StringComparison.OrdinalIgnoreCase);
            }
        }

        private FMUser RequireUser(FMObject found, string userId)
        {
            FMUser user = found as FMUser;
            if (user == null)
            {
                throw Fault("The object is not a user: " + userId, FMUserManagementException.INVALIDARG);
            }

            return user;
        }

        /// <summary>
        /// Calls the embedded directory for what TalnoVoManagement does not offer; a directory fault
        /// becomes an FMUserManagementException.
        /// </summary>
        private T CallDirectory<T>(Func<IManagement, T> call)
        {
            try
            {
                // Each call opens its own client with Windows authentication. The client is closed
                // afterwards, also when the call throws.
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    return call(client.Client);
                }
            }
            catch (FaultException<LANDETRO.Directory.Base.LANDETRODirectoryException> fault)
            {
                // Only directory faults are turned into FMUserManagementException; other
                // exceptions pass through unchanged.
                throw Fault(fault.Detail.Message, FMUserManagementException.FAIL);
            }
        }

        /// <summary>
        /// A failure as the service contract declares it, which 045 hands on to its COM callers.
        /// </summary>
        private static FaultException<FMUserManagementException> Fault(string message, uint code)
        {
            return new FaultException<FMUserManagementException>(new FMUserManagementException(message, code), message);
        }

        private bool Queue(string template, StringDictionary values)
        {
            MailMessage message = new MailMessage(FMDirectory.TemplatesDirectory, FMDirectory.PickupDirectory);
            // The template is filled from the values before the message is queued. The caller
            // receives Queue's result as it is.
            message.Prepare(template, values);
            return message.Queue();
        }

        private FMObject ToFMObject(AdObject entry, bool extended)
        {
            FMObject fmObject;
            AdUserEx user = entry as AdUserEx;
            if (user != null)
            {
                FMUser fmUser = extended ? new FMUserEx() : new FMUser();
                // The object type follows the configured directory, not where the entry came from.
                fmUser.ObjectType = IsActiveDirectory ? FMObjectType.AdUser : FMObjectType.LandetroUser;
                // A user's CommonName is its user name, which is what the CommonName search
                // compares.
                fmUser.CommonName = user.UserName;
                fmUser.UserName = user.UserName;
                fmUser.Title = user.Title;
                fmUser.FirstName = user.FirstName;
                fmUser.LastName = user.LastName;
                fmUser.Address = user.Address;
                fmUser.Phone = user.Phone;
                fmUser.Fax = user.Fax;
                fmUser.Mobile = user.Mobile;
                fmUser.Company = user.Company;
                fmUser.Department = user.Department;
                fmUser.Office = user.Office;
                FMUserEx fmUserEx = fmUser as FMUserEx;
                if (fmUserEx != null)
                {
                    fmUserEx.IsExpired = user.IsExpired;
                    fmUserEx.IsLocked = user.IsLocked;
                    fmUserEx.PasswordNeverExpires = user.PasswordNeverExpires;
                    fmUserEx.PasswordMustBeChanged = user.PasswordMustBeChanged;
                }

                fmObject = fmUser;
            }
            else
            {
                fmObject = new FMGroup();
                fmObject.ObjectType = IsActiveDirectory ? FMObjectType.AdGroup : FMObjectType.LandetroGroup;
                fmObject.CommonName = ((AdGroup)entry).CommonName;
            }

            fmObject.ObjectGuid = entry.ObjectGuid;
            fmObject.DisplayName = entry.DisplayName;
            fmObject.Description = entry.Description;
            fmObject.EmailAddress = entry.EmailAddress;
            return fmObject;
        }

        private static AdUserEx ToAdUserEx(FMUserEx user)
        {
            // ObjectType is always User here, and the password is passed through to the directory
            // with the rest.
            return new AdUserEx
            {
                ObjectType = ObjectType.User,
                ObjectGuid = user.ObjectGuid,
                DisplayName = user.DisplayName,
                Description = user.Description,
                EmailAddress = user.EmailAddress,
                UserName = user.UserName,
                Title = user.Title,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Address = user.Address,
                Phone = user.Phone,
                Fax = user.Fax,
                Company = user.Company,
                Department = user.Department,
                Office = user.Office,
                Mobile = user.Mobile,
                IsExpired = user.IsExpired,
                IsLocked = user.IsLocked,
                Password = user.Password,
                PasswordNeverExpires = user.PasswordNeverExpires,
                PasswordMustBeChanged = user.PasswordMustBeChanged
            };
        }

        #endregion
    }
}
