/*
 * Runs user-management jobs against a live attendant process, which the InstalledAttendant fixture
 * starts unless every port in asettings.xml already answers, and stops only if it started it. The
 * tests create users, groups, hierarchy levels and roles through FMUserManagement, the directory
 * management and the permission store, all over the same shared database, then check lookups,
 * direct and effective permissions, authentication and password reset. Each test takes fresh
 * random names, so leftovers from earlier runs and other tests cannot collide with it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using LANDETRO.Common.UserManagement;
using LANDETRO.Common.UserManagement.AD;
using LANDETRO.Common.UserManagement.TALNOVO;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.UserManagement;
using LANDETRO.DorneNix.UserManagement.COM;
using LANDETRO.DorneNix.UserManagement.Service;
using LANDETRO.FM.ML.WSAPI.Authentication;
using LANDETRO.FM.ML.WSAPI.Base;
using Xunit;
using PermissionStore = LANDETRO.Common.UserManagement.UserManagement;

// One test at a time: several tests start attendants, and the installed root's database and directory are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Runs the attendant of the installed root (install.sh: UserMode 4, the directory stand-in in
    /// asettings.xml, usrmng.fdb with its schema) unless it already runs, and stops it at the end.
    /// </summary>
    public class InstalledAttendant : IDisposable
    {
        /// <summary>
        /// Stays null when the attendant was already running, so Dispose leaves that process alone.
        /// </summary>
        private readonly Process host;

        public InstalledAttendant()
        {
            string root = FMDirectory.GetRootDirectory();
            // The root is joined to the file name with no separator, so it must end with one; each
            // top-level element that has a Port child gives one port.
            int[] ports = XDocument.Load(root + "asettings.xml").Root.Elements().Where(e => e.Element("Port") != null)
                .Select(e => (int)e.Element("Port")).ToArray();
            // All must answer; a single closed port starts a new attendant. With no ports listed,
            // All is true and nothing is started.
            if (ports.All(Listening))
            {
                return;
            }

            // The trailing backslash is trimmed before Path.Combine, and the path is quoted so
            // spaces in the root survive as one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(root.TrimEnd('\\'), "FMAttendant.exe") + "\"");
            info.UseShellExecute = false;
            // Lets mono resolve Windows-style paths and case-mismatched file names the attendant
            // uses.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Its log lines are read off all the time: a full pipe would stop the attendant at its next line.
            info.RedirectStandardOutput = true;
            // Standard error is read off for the same reason as standard output.
            info.RedirectStandardError = true;
            host = Process.Start(info);
            // It says so once every plug-in (the WSAPI services included) has started.
            ManualResetEvent started = new ManualResetEvent(false);
            // The handler is attached before reading begins, so the first lines cannot be missed.
            host.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("Attendant started")) started.Set(); };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
            // Waits at most 120000 ms, two minutes; the constructor returns after that whether or
            // not the line came.
            started.WaitOne(120000);
        }

        public void Dispose()
        {
            if (host != null)
            {
                // kill sends SIGTERM so the attendant gets to shut down; waiting on kill only
                // makes sure the signal went out.
                Process.Start("kill", "-TERM " + host.Id).WaitForExit();
                // Gives it up to 60000 ms to exit.
                Assert.True(host.WaitForExit(60000), "the attendant stops on SIGTERM");
            }
        }

        private static bool Listening(int port)
        {
            try
            {
                // A completed connection on localhost means something listens on the port; a
                // refused one throws SocketException.
                using (new TcpClient("localhost", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The user-management jobs through FMUserManagementService, as 045's COM class and 013's
    /// web-service authentication reach it, with the embedded directory of the running attendant.
    /// </summary>
    public class UserManagementTests : IClassFixture<InstalledAttendant>
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test, so each test gets its own
        /// instance.
        /// </summary>
        private readonly FMUserManagement um = new FMUserManagement();

        private string CreateUser(string name, string password, FMPermissionSet set)
        {
            // The mail address and display name are derived from the name, so tests can search and
            // compare by them.
            FMUserEx user = new FMUserEx { UserName = name, EmailAddress = name + "@example.test", DisplayName = "User " + name, Password = password };
            return um.CreateFMUser(user, set);
        }

        /// <summary>
        /// The permission store as the service opens it.
        /// </summary>
        private static PermissionStore Store()
        {
            PermissionStore store = new PermissionStore();
            // Init reports failure by returning false; asserting it stops the test before the
            // store is used.
            Assert.True(store.Init(DatabaseType.Firebird, DorneNixConfiguration.GetUserManagementConnection().ConnectionString));
            return store;
        }

        private static string NewName()
        {
            // "u" plus the first 12 hex digits of a new guid, 13 characters.
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        [Fact]
        public void CreatedUserIsFoundByMailAndIdAndListedByItsPermissionSet()
        {
            string name = NewName();
            // The returned id is the object's ObjectGuid in later lookups.
            string id = CreateUser(name, "Secret123", FMPermissionSet.Fax);

            FMUser byMail = um.SearchForFMUser(FMSearchType.EmailAddress, name + "@example.test");
            FMUser byId = um.GetFMUser(id);

            Assert.Equal(id, byMail.ObjectGuid);
            Assert.Equal(new[] { name, name + "@example.test", "User " + name }, new[] { byId.UserName, byId.EmailAddress, byId.DisplayName });
            Assert.Equal(FMObjectType.LandetroUser, byId.ObjectType);
            // A freshly created user's direct permissions equal the set's value cast to
            // FMPermissions.
            Assert.Equal((FMPermissions)FMPermissionSet.Fax, um.GetFMObjectPermissions(id));
            Assert.Contains(um.GetFMObjects(FMPermissionSet.Fax), o => o.ObjectGuid == id);
            Assert.DoesNotContain(um.GetFMObjects(FMPermissionSet.Sms), o => o.ObjectGuid == id);
            // An unknown address yields null rather than an exception.
            Assert.Null(um.SearchForFMUser(FMSearchType.EmailAddress, "nobody-" + name + "@example.test"));
        }

        [Fact]
        public void WebServiceAuthenticatesByMailWithTheRightPasswordOnly()
        {
            string name = NewName();
            string id = CreateUser(name, "Secret123", FMPermissionSet.WSAPI);
            LANDETROUserAuthentication auth = new LANDETROUserAuthentication();
            Assert.True(auth.Init());

            CallerSource source;
            // The third argument is a caller id; the out source is what the assert below checks.
            bool right = auth.AuthenticateUser(name + "@example.test", "Secret123", "{79BC6AC4-A9D7-4EA7-A83A-3693F5523099}", out source);
            bool wrong = auth.AuthenticateUser(name + "@example.test", "Wrong123");
            // Details are looked up by user name, not mail, and a wrong password gives null.
            IFMUserDetails details = auth.getUserDetails(name, "Secret123");

            Assert.True(right);
            Assert.Equal(CallerSource.FmMobileWindowsClient, source);
            Assert.False(wrong);
            Assert.Equal(name + "@example.test", details.Email);
            Assert.Null(auth.getUserDetails(name, "Wrong123"));

            FMIdentity identity = um.Authenticate(name, "Secret123").FMIdentity;
            Assert.Equal(id, identity.Guid);
            // The WSAPI set shows up as the WebServiceAPI permission in the principal's identity.
            Assert.Equal(FMPermissions.WebServiceAPI, identity.Permissions);
        }

        [Fact]
        public void ChangedPermissionsAndDeletionTakeEffect()
        {
            string name = NewName();
            string id = CreateUser(name, "Secret123", FMPermissionSet.Fax);

            um.AddFMObject(id, FMPermissionSet.Sms);
            um.RemoveFMObjectPermission(id, FMPermissionSet.Fax);
            // Read before deletion, because after it the user is no longer found.
            FMPermissions changed = um.GetFMObjectPermissions(id);
            um.DeleteFMUser(id);

            Assert.Equal((FMPermissions)FMPermissionSet.Sms, changed);
            Assert.DoesNotContain(um.GetFMObjects(FMPermissionSet.Sms), o => o.ObjectGuid == id);
            FMUserManagementException missing = Assert.Throws<FMUserManagementException>(() => um.GetFMUser(id));
            // unchecked lets the constant convert to int even when it lies above int.MaxValue, as
            // failure HRESULTs with their high bit set do.
            Assert.Equal(unchecked((int)FMUserManagementException.OBJECT_NOTFOUND), missing.HResult);
            Assert.False(um.ValidateCredentials(name, "Secret123"));
        }

        [Fact]
        public void UnknownObjectAndWeakPasswordAreRefused()
        {
            // A random guid names no object, so granting to it fails.
            FMUserManagementException unknown = Assert.Throws<FMUserManagementException>(() => um.AddFMObject(Guid.NewGuid().ToString(), FMPermissionSet.Fax));
            Assert.Equal(unchecked((int)FMUserManagementException.OBJECT_NOTFOUND), unknown.HResult);
            Assert.Equal(PasswordValidation.PasswordTooShort, um.ValidatPassword("a1"));
            Assert.Equal(PasswordValidation.PasswordValid, um.ValidatPassword("Secret123"));
            // Creation applies the same password rule and throws for a short one.
            Assert.Throws<FMUserManagementException>(() => CreateUser(NewName(), "short", FMPermissionSet.Fax));
        }

        [Fact]
        public void GroupPermissionsReachItsMembersUnlessDenied()
        {
            string name = NewName();
            string user = CreateUser(name, "Secret123", FMPermissionSet.Fax);
            TalnoVoManagement directory = new TalnoVoManagement();
            string group = directory.CreateGroup(new AdGroup { CommonName = NewName() });
            Assert.True(directory.AddMemberToGroup(group, user));
            // The group's set reaches the user only through effective permissions; the direct ones
            // stay Fax.
            um.AddFMObject(group, FMPermissionSet.Administrator);

            FMPrincipal principal = um.Authenticate(name, "Secret123");

            Assert.Equal((FMPermissions)FMPermissionSet.Fax, um.GetFMObjectPermissions(user));
            Assert.Equal((FMPermissions)(FMPermissionSet.Fax | FMPermissionSet.Administrator), um.GetFMObjectEffectivePermissions(user));
            Assert.True(principal.IsInRole(FMPermissions.Administrator));
            Assert.Contains(um.GetFMGroupUsers(group), u => u.ObjectGuid == user);
            // With true, users reached through their groups are listed; with false only those
            // holding the set themselves.
            Assert.Contains(um.GetFMUsers(FMPermissionSet.Administrator, true), u => u.ObjectGuid == user);
            Assert.DoesNotContain(um.GetFMUsers(FMPermissionSet.Administrator, false), u => u.ObjectGuid == user);

            PermissionStore store = Store();
            // Writing the user's entry with Administrator denied overrides the grant the user gets
            // through the group.
            store.AssignObjectPermissions(new ObjectPermissions { ProductId = FMUserManagementService.ProductId, ObjectId = user, AllowedPermissions = (long)FMPermissionSet.Fax, DeniedPermissions = (long)FMPermissions.Administrator });
            Assert.False(um.GetFMObjectEffectivePermissions(user).HasFlag(FMPermissions.Administrator));
            // The group is removed only when every assert before it passed.
            Assert.True(directory.DeleteGroup(group));
        }

        [Fact]
        public void UserInTwoGroupsAuthenticatesWithBothGroupsPermissions()
        {
            string name = NewName();
            string user = CreateUser(name, "Secret123", FMPermissionSet.Fax);
            TalnoVoManagement directory = new TalnoVoManagement();
            string sms = directory.CreateGroup(new AdGroup { CommonName = NewName() }), wsapi = directory.CreateGroup(new AdGroup { CommonName = NewName() });
            Assert.True(directory.AddMemberToGroup(sms, user) && directory.AddMemberToGroup(wsapi, user));
            um.AddFMObject(sms, FMPermissionSet.Sms);
            um.AddFMObject(wsapi, FMPermissionSet.WSAPI);

            FMIdentity identity = um.Authenticate(name, "Secret123").FMIdentity;

            // Direct Fax and the Sms and WSAPI sets of both groups add up in one identity.
            Assert.Equal((FMPermissions)(FMPermissionSet.Fax | FMPermissionSet.Sms | FMPermissionSet.WSAPI), identity.Permissions);
            Assert.True(directory.DeleteGroup(sms) && directory.DeleteGroup(wsapi));
        }

        [Fact]
        public void RolesGrantThroughTheObjectAndItsHierarchyLevels()
        {
            string user = CreateUser(NewName(), "Secret123", FMPermissionSet.WSAPI);
            PermissionStore store = Store();
            // Each new level is a department under the service's root hierarchy; the lambda
            // returns its id.
            Func<string, string> newLevel = name => store.CreateHierarchy(new Hierarchy { CompanyId = FMUserManagementService.CompanyId, ParentId = FMUserManagementService.RootHierarchyId, Name = name, Type = HierarchyType.Department });
            // Each new role grants the one given permission for the service's product.
            Func<string, FMPermissions, string> newRole = (name, granted) => store.CreateRole(new Role { Name = name, Permissions = new List<RolePermissions> { new RolePermissions { ProductId = FMUserManagementService.ProductId, AllowedPermissions = (long)granted } } });
            string level = newLevel("Sales");
            // Places the user on the new level, so roles on that level reach it.
            Assert.True(store.UpdateObject(new ObjectEntry { Id = user, HierarchyId = level, ObjectType = ObjectType.User }));
            string smsRole = newRole("sms", FMPermissions.SmsByEmail);
            string monitorRole = newRole("monitor", FMPermissions.MonitorAccess);

            Assert.True(store.AssignRoleToObject(smsRole, user));
            Assert.True(store.AssignRoleToHierarchy(monitorRole, level));
            // A second role on the same level, and two groups of the user on levels of their own, each with a role.
            Assert.True(store.AssignRoleToHierarchy(newRole("reports", FMPermissions.ReportingAccess), level));
            TalnoVoManagement directory = new TalnoVoManagement();
            // Each group gets its own level and a role there, showing that roles reach members
            // through their groups' levels too.
            foreach (FMPermissions granted in new[] { FMPermissions.LineAccess, FMPermissions.Administrator })
            {
                string group = directory.CreateGroup(new AdGroup { CommonName = NewName() });
                Assert.True(directory.AddMemberToGroup(group, user));
                um.AddFMObject(group, FMPermissionSet.WSAPI);
                string groupLevel = newLevel("Group " + granted);
                Assert.True(store.UpdateObject(new ObjectEntry { Id = group, HierarchyId = groupLevel, ObjectType = ObjectType.Group }));
                Assert.True(store.AssignRoleToHierarchy(newRole("group " + granted, granted), groupLevel));
            }

            // WebServiceAPI comes from the user's own set, SmsByEmail from its own role,
            // MonitorAccess and ReportingAccess from its level's two roles, LineAccess and
            // Administrator from its groups' levels.
            Assert.Equal(FMPermissions.WebServiceAPI | FMPermissions.SmsByEmail | FMPermissions.MonitorAccess | FMPermissions.ReportingAccess | FMPermissions.LineAccess | FMPermissions.Administrator,
                um.GetFMObjectEffectivePermissions(user));
            Assert.Contains(store.GetObjectsByCompany(FMUserManagementService.CompanyId), o => o.Id == user);
            // The monitor role sits on the level, yet its objects include the user placed on it.
            Assert.Contains(store.GetRoleObjects(monitorRole), o => o.Id == user);
        }

        [Fact]
        public void PasswordResetByMailQueuesTheTokenThatSetsTheNewPassword()
        {
            string name = NewName();
            CreateUser(name, "Secret123", FMPermissionSet.Fax);
            // The new mail is the one file absent from this snapshot; Single fails if no file or
            // more than one file appears.
            string[] before = Directory.GetFiles(FMDirectory.PickupDirectory);

            Assert.True(um.ResetPasswordByMail(name));

            string mail = File.ReadAllText(Directory.GetFiles(FMDirectory.PickupDirectory).Except(before).Single());
            Assert.Contains("To: " + name + "@example.test", mail);
            // Takes the text between the first and second colon of the line with "token is:", so
            // the token itself must hold no colon: "Your token is: ab12" gives "ab12".
            string token = mail.Split('\n').Single(l => l.Contains("token is:")).Split(':')[1].Trim();
            // A wrong token is refused first, and must not spend the right one.
            Assert.False(um.SetPasswordBytoken(name, "not-" + token, "Newer4567"));
            Assert.True(um.SetPasswordBytoken(name, token, "Newer4567"));
            Assert.True(um.ValidateCredentials(name, "Newer4567"));
            // The old password stops working once the token has set the new one.
            Assert.False(um.ValidateCredentials(name, "Secret123"));
        }
    }
}
