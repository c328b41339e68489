using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.UserManagement.Service;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace LANDETRO.DorneNix.UserManagement.COM
{
    [ClassInterface(ClassInterfaceType.None),
   Guid("9461A9C5-5FCC-481B-AEB3-1DFCA45DAD41")]
    public class FMUserManagement : IFMUserManagement
    {
        internal ILogger _log = LogManager.GetLogger("UserManagement.COM");
        /// <summary>
        /// Static, so one service object is shared by all instances in the process; any instance's
        /// constructor clears it for all of them.
        /// </summary>
        internal static IFMUserManagement _fmUM;

        static FMUserManagement()
        {
            // Runs once per process before the first instance is made, so logging is configured
            // before any _log use in Execute.
            LogManager.Initialize(@"HKEY_LOCAL_MACHINE\Software\LANDETRO Fax & Voice\DorneNix\Config");
        }

        public FMUserManagement()
        {
            // Resets the shared static field, so every new instance drops the service object
            // cached by earlier instances and the next call through fmUM builds a fresh one.
            _fmUM = null;
        }

        private IFMUserManagement fmUM
        { get
             {

                // Lazy creation: the service is built on first use, not in the constructor, so a
                // failure while constructing it happens inside Execute and is logged and mapped
                // there.
                if (_fmUM == null)
                {
                    _fmUM = new FMUserManagementService();
                }
                return _fmUM; 
            }
        }

        #region Execution Methods

        /// <summary>
        /// Dispatcher used by every interface member: runs the first non-null delegate, checked in
        /// order f0, f1, f2, f3, and passes only the arguments that delegate takes. The unused
        /// trailing arguments are ignored. If all four are null, f3 is invoked and the resulting
        /// exception becomes the "Unknown" error.
        /// </summary>
        public R Execute<A1, A2, A3, R>(Func<R> f0, Func<A1, R> f1, Func<A1, A2, R> f2, Func<A1, A2, A3, R> f3, A1 a1, A2 a2, A3 a3)
        {
            try
            {
                if (f0 != null)
                {
                    return f0();
                }
                else if (f1 != null)
                {
                    return f1(a1);
                }
                else if (f2 != null)
                {
                    return f2(a1, a2);
                }
                else
                    return f3(a1, a2, a3);
            }
            catch (FaultException<FMUserManagementException> fault)
            {
                _log.Error(fault.Detail + "\r\n" + fault.StackTrace);
                throw fault.Detail;
            }
            catch (Exception x)
            {
                _log.Error(x);
                // 0x80004005 is E_FAIL, the standard COM "unspecified error" HRESULT.
                throw new FMUserManagementException("Unknown", (uint)0x80004005); // 80004005 Unknown error
            }
        }

        /// <summary>
        /// The overloads below fill the unused delegate slots with null and the unused argument
        /// slots with false, which fixes the unused generic types as bool.
        /// </summary>
        public R Execute<R>(Func<R> f) { return Execute(f, null, null, null, false, false, false); }
        public R Execute<A, R>(Func<A, R> f, A a) { return Execute(null, f, null, null, a, false, false); }
        public R Execute<A1, A2, R>(Func<A1, A2, R> f, A1 a1, A2 a2) { return Execute(null, null, f, null, a1, a2, false); }
        public R Execute<A1, A2, A3, R>(Func<A1, A2, A3, R> f, A1 a1, A2 a2, A3 a3) { return Execute(null, null, null, f, a1, a2, a3); }

        /// <summary>
        /// Actions are wrapped in delegates that return a dummy true, so void members get the same
        /// logging and exception mapping as members that return values.
        /// </summary>
        public void ExecuteAction(Action f) { Execute<bool>(() => { f(); return true; }); }
        public void ExecuteAction<A>(Action<A> f, A a) { Execute<A, bool>((p) => { f(p); return true; }, a); }
        public void ExecuteAction<A1, A2>(Action<A1, A2> f, A1 a1, A2 a2) { Execute<A1, A2, bool>((p1, p2) => { f(p1, p2); return true; }, a1, a2); }
        public void ExecuteAction<A1, A2, A3>(Action<A1, A2, A3> f, A1 a1, A2 a2, A3 a3) { Execute<A1, A2, A3, bool>((p1, p2, p3) => { f(p1, p2, p3); return true; }, a1, a2, a3); }

        #endregion

        #region IFMUserManagement

        public DSType GetDirectoryServiceType() { return Execute(() => { return fmUM.GetDirectoryServiceType(); }); }
        public bool IsLandetroDirectoryInstalled() { return Execute(() => { return fmUM.IsLandetroDirectoryInstalled(); }); }
        public FMObject AddFMObject(string objectId, FMPermissionSet ps) { return Execute((o, p) => { return fmUM.AddFMObject(o, p); }, objectId, ps); }
        public void RemoveFMObject(string objectId) { ExecuteAction(o => fmUM.RemoveFMObject(o), objectId); }
        public void RemoveFMObjectPermission(string objectId, FMPermissionSet permissionSet) { ExecuteAction((o, p) => fmUM.RemoveFMObjectPermission(o, p), objectId, permissionSet); }
        public FMPermissions GetFMObjectEffectivePermissions(string objectId) { return Execute(o => fmUM.GetFMObjectEffectivePermissions(o), objectId); }
        public FMPermissions GetFMObjectPermissions(string objectId) { return Execute(o => fmUM.GetFMObjectPermissions(o), objectId); }
        public FMPermissions GetFMObjectPermissionsEx(string objectId, FMGroup[] memberOfs) { return Execute((o, m) => fmUM.GetFMObjectPermissionsEx(o, m), objectId, memberOfs); }
        public FMObject GetFMObject(string objectId) { return Execute(o => fmUM.GetFMObject(o), objectId); }
        public FMObject SearchForFMObject(FMSearchType searchType, string filter) { return Execute((s, f) => fmUM.SearchForFMObject(s, f), searchType, filter); }
        public FMObject SearchForFMObjectEx(FMSearchType searchType, string filter) { return Execute((s, f) => fmUM.SearchForFMObjectEx(s, f), searchType, filter); }
        public FMUser GetFMUser(string userId) { return Execute(s => fmUM.GetFMUser(s), userId); }
        public FMUser SearchForFMUser(FMSearchType searchType, string filter) { return Execute((s, f) => fmUM.SearchForFMUser(s, f), searchType, filter); }
        public FMUser SearchForFMUserEx(FMSearchType searchType, string filter) { return Execute((s, f) => fmUM.SearchForFMUserEx(s, f), searchType, filter); }
        public FMObject[] GetAllFMObjects() { return Execute(() => { return fmUM.GetAllFMObjects(); }); }
        public FMUser[] GetAllFMUsers(bool resolveGroups) { return Execute(r => fmUM.GetAllFMUsers(r), resolveGroups); }
        public FMGroup[] GetAllFMGroups(bool resolveGroups) { return Execute(r => fmUM.GetAllFMGroups(r), resolveGroups); }
        public FMObject[] GetFMObjects(FMPermissionSet permissionSet) { return Execute(p => fmUM.GetFMObjects(p), permissionSet); }
        public FMUser[] GetFMUsers(FMPermissionSet permissionSet, bool resolveGroups) { return Execute((p, r) => fmUM.GetFMUsers(p, r), permissionSet, resolveGroups); }
        public FMGroup[] GetFMGroups(FMPermissionSet permissionSet, bool resolveGroups) { return Execute((p, r) => fmUM.GetFMGroups(p, r), permissionSet, resolveGroups); }
        public int GetFMObjectCount(FMPermissionSet permissionSet) { return Execute(p => fmUM.GetFMObjectCount(p), permissionSet); }
        public int GetFMUserCount(FMPermissionSet permissionSet, bool resolveGroups) { return Execute((p, r) => fmUM.GetFMUserCount(p, r), permissionSet, resolveGroups); }
        /// <summary>
        /// ToArray copies the service's sequence into a string array, a form COM callers can
        /// marshal.
        /// </summary>
        public string[] GetFMObjectSid(FMSearchType searchType, string filter) { return Execute((s, f) => fmUM.GetFMObjectSid(s, f).ToArray(), searchType, filter); }
        public FMUser[] GetFMGroupUsers(string groupId){ return Execute(g => fmUM.GetFMGroupUsers(g), groupId);}
        public FMGroup[] GetFMGroupGroups(string groupId){return Execute(g => fmUM.GetFMGroupGroups(g), groupId);}
        public FMGroup[] GetFMObjectMemberOf(string objectId){return Execute(o => fmUM.GetFMObjectMemberOf(o), objectId);}

        public string CreateFMUser(FMUserEx user, FMPermissionSet defaultPermissionSet) { return Execute((u, d) => fmUM.CreateFMUser(u, d), user, defaultPermissionSet); }
        public void UpdateFMUser(FMUserEx user) { ExecuteAction(u => fmUM.UpdateFMUser(u), user); }
        public void DeleteFMUser(string userId) { ExecuteAction(u => fmUM.DeleteFMUser(u), userId); }
        public FMUserEx GetFMUserEx(string userId) { return Execute(u => fmUM.GetFMUserEx(u), userId); }

        public string CreateTALNOVOAdministrator(FMUserEx user, FMPermissionSet ps){return Execute((u, p) => fmUM.CreateTALNOVOAdministrator(u, p), user, ps);}
        public FMUserEx[] GetAllTALNOVOUsers(){return Execute(() => fmUM.GetAllTALNOVOUsers());}
        public FMGroup[] GetAllTALNOVOGroups(){return Execute(() => fmUM.GetAllTALNOVOGroups());}

        /// <summary>
        /// Hidden from COM clients, so only managed callers can call Authenticate; the other
        /// password members stay visible.
        /// </summary>
        [ComVisible(false)]
        public FMPrincipal Authenticate(string username, string password) { return Execute((u, p) => fmUM.Authenticate(u, p), username, password); }
        public bool ValidateCredentials(string username, string password) { return Execute((u, p) => fmUM.ValidateCredentials(u, p), username, password); }
        public bool ResetPassword(string userName, string oldPassword, string newPassword) { return Execute((u, o, n) => fmUM.ResetPassword(u, o, n), userName, oldPassword, newPassword); }
        public void ResetPasswordElevated(string userName, string newPassword) { ExecuteAction((u, n) => fmUM.ResetPasswordElevated(u, n), userName, newPassword); }
        public bool ResetPasswordByMail(string userName) { return Execute(u => fmUM.ResetPasswordByMail(u), userName); }
        public bool SetPasswordBytoken(string username, string token, string newPassword) { return Execute((u, t, n) => fmUM.SetPasswordBytoken(u, t, n), username, token, newPassword); }
        public bool SendWelcomeEmailUsingId(string userId) { return Execute(u => fmUM.SendWelcomeEmailUsingId(u), userId); }
        public bool SendWelcomeEmail(FMObject user) { return Execute(u => fmUM.SendWelcomeEmail(u), user); }
        public PasswordValidation ValidatPassword(string password) { return Execute(p => fmUM.ValidatPassword(p), password); }

        /// <summary>
        /// Goes through fmUM like the other members, so on a fresh instance this first creates the
        /// service and then calls CleanUp on it.
        /// </summary>
        public void CleanUp() { ExecuteAction(() => fmUM.CleanUp()); }

        #endregion
    }
}
