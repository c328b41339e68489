using System;
using System.Security.Principal;
using System.Threading;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.UserManagement;
using LANDETRO.DorneNix.UserManagement.Service;
using LANDETRO.FM.ML.WSAPI.Base;

namespace LANDETRO.FM.ML.WSAPI.Authentication
{
    public class LANDETROUserAuthentication : IUserAuthentication
    {
        private const String FMCLIENTUSERLOGIN = "{FM-CLIENT-LOGIN-PLACEHOLDER}";
        private const String FMCLIENTUSERPASSWORD = "{FM-CLIENT-PASSWORD-PLACEHOLDER}";
        // FM Application IDs
        private const String FmWebClientAapplicationId = "{a4b545b9-1ca3-4929-add0-072a9912bb10}";
        private const String FmIosClientAapplicationId = "{999ab6e0-562a-4ea4-a06d-479284004f64}";
        private const String FmAndroidClientAapplicationId = "{32b60303-1f91-4b40-91c1-6902ac9ec8da}";
        private const String FmWindowsClientAapplicationId = "{79bc6ac4-a9d7-4ea7-a83a-3693f5523099}";
        protected FMUserManagementService fmUM;
        protected ILogger _log = LogManager.GetLogger("WSAPI_AUTHENTICATION");

        public LANDETROUserAuthentication()
        {
            isInitialized = false;
        }

        public bool isInitialized { get; private set; }

        /// <summary>
        /// A constructor failure leaves isInitialized false, and every authentication method then
        /// returns false or null without calling the service.
        /// </summary>
        public bool Init()
        {
            try
            {
                fmUM = new FMUserManagementService();
                isInitialized = true;
            }
            catch (Exception e)
            {            	
                _log.Error("Failed to initialize user-management.", e);
                isInitialized = false;
            }

            return isInitialized;
        }

        public bool AuthenticateUser(String username, String password)
        {
            if (!isInitialized)
            {
                _log.Warn("AuthenticateUser::Failed ton initialize");
                return false;
            }
            try
            {              
                // Any exception, including a null principal or identity, is logged and reported as
                // a failed login rather than thrown.
                return fmUM.Authenticate(username, password).FMIdentity.IsAuthenticated;
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Authenticate User exception '{0}'", e.Message);
                return false;
            }
        }

        public FMPrincipal AuthenticateUsr(String username, String password)
        {
            if (!isInitialized)
            {
                return null;
            }
            try
            {
                FMPrincipal principal = fmUM.Authenticate(username, password);
                // This sets the principal for the current thread only, and it does so before
                // anyone checks IsAuthenticated. getUserDetails makes that check afterwards.
                Thread.CurrentPrincipal = principal;
                return principal;
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Authenticate User exception '{0}'", e.Message);
                return null;
            }
        }

        /// <summary>
        /// The source starts as FMWSAPI. The FM client login is tried only when normal
        /// authentication fails, and the application ID is looked at only when it succeeds.
        /// </summary>
        public bool AuthenticateUser(string UserMail, string Password, string ApplicationID, out CallerSource source)
        {
            source = CallerSource.FMWSAPI;           
            bool res = AuthenticateUser(UserMail, Password);
            // Check is the server is authenticating the FM Client only if the user inside the FM Server
            // is not authenticated already
            if (!res && isFMClientAuthenticating(UserMail, Password))
            {
                _log.Info("FM Client authenticated");
                source = CallerSource.FMCLIENT;
                res = true;
            }
                // Check the user authenticaion from the different FM applications
            else if (res && !String.IsNullOrEmpty(ApplicationID))
            {
                source = CheckApplicationId(ApplicationID);
            }

            return res;
        }

        private CallerSource CheckApplicationId(String applicationId)
        {
            // Matching ignores case because the ID is lowered and the constants are already
            // lowercase; any other ID, including one without braces, stays FMWSAPI.
            switch (applicationId.ToLowerInvariant())
            {
                case FmIosClientAapplicationId:
                    _log.Info("FM IOS Client authenticated");
                    return CallerSource.FmMobileIosClient;
                case FmAndroidClientAapplicationId:
                    _log.Info("FM Android Client authenticated");
                    return CallerSource.FmMobileAndroidClient;
                case FmWindowsClientAapplicationId:
                    _log.Info("FM Windows Client authenticated");
                    return CallerSource.FmMobileWindowsClient;
                case FmWebClientAapplicationId:
                    _log.Info("FM Web Client authenticated");
                    return CallerSource.FMWEBCLIENT;
            }
            return CallerSource.FMWSAPI;
        }

        private bool isFMClientAuthenticating(String userEmail, String password)
        {
            // Both the login and the password are compared ordinally without regard to case. A
            // null argument is never equal to either constant, so it gives false.
            if (String.Equals(userEmail, FMCLIENTUSERLOGIN, StringComparison.OrdinalIgnoreCase) &&
                String.Equals(password, FMCLIENTUSERPASSWORD, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }        

        public IFMUserDetails getUserDetails(string UserMail, string Password)
        {
            if (!isInitialized)
            {
                return null;
            }
            try
            {
                FMPrincipal principal = AuthenticateUsr(UserMail, Password);

                // A null principal covers both an uninitialized service and a caught
                // authentication exception.
                if (principal == null || principal.FMIdentity == null || !principal.FMIdentity.IsAuthenticated)
                {
                    return null;
                }

                IFMUser user = null;

                // This has its own catch so a lookup failure gets a separate log message from an
                // authentication failure.
                try
                {
                    user = fmUM.GetFMUser(principal.FMIdentity.Guid);
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("getUserDetails: EXCEPTION: while GetFMUser: '{0}'", e.Message);
                    return null;
                }

                if (user == null)
                {
                    _log.Error("getUserDetails user details fetch returned null");
                    return null;
                }

                // Create the result object
                UserDetails details = new UserDetails();

                // We return all details for now. The WSAPI client will select the needed operations though.
                details.Email = user.EmailAddress;
                details.FullName = user.DisplayName;
                details.Department = user.Department;
                details.Company = user.Company;
                details.TelephoneNumber = user.Phone;
                details.FaxNumber = user.Fax;
                details.MobileNumber = user.Mobile;

                _log.InfoFormat("Returning authentication user details for {0}",UserMail);

                return details;
            }
            catch (Exception e)
            {
                _log.ErrorFormat("getUserDetails exception '{0}'", e.Message);
                return null;
            }
            finally
            {
                // Close runs on every exit from the try block, including the null returns inside
                // it. The not-initialized return above skips it.
                Close();
            }
        }


        public void Close() {}
    }

    /// <summary>
    /// This holds the values copied from the user record, with no logic of its own.
    /// </summary>
    public class UserDetails : IFMUserDetails
    {
        public string FullName { get; set; }

        public string Department { get; set; }

        public string Email { get; set; }

        public string Company { get; set; }

        public string TelephoneNumber { get; set; }
        public string FaxNumber { get; set; }
        public string MobileNumber { get; set; }
    }
}
