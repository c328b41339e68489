using System;
using System.Collections.Generic;
using System.ServiceModel;
using LANDETRO.Common.Logging;
using LANDETRO.Common.UserManagement.AD;

// for easy utility
using GroupEntry = LANDETRO.Common.UserManagement.AD.AdGroup;
using UserEntry = LANDETRO.Common.UserManagement.AD.AdUserEx;
using LANDETRO.Common.WCF.Base;
using LANDETRO.Directory.API;
using LANDETRO.Directory.Base;
using LANDETRO.Directory.Base.Data;
using LANDETRO.Directory.Data;

namespace LANDETRO.Common.UserManagement.TALNOVO
{
    /// <summary>
    /// This class provides user and group management functionality
    /// to LANDETRODirectory
    /// </summary>
    /// 
    public class TalnoVoManagement
    {
        #region public functions
        /// <summary>
        /// This function creates a new user
        /// </summary>
        /// <param name="adUserEx">A new AdUserEx instance to be inserted into the directory without guid. The guid will be generated in the directory </param>
        /// <returns>Return user Guid if succeeded, otherwise null</returns>
        public string CreateUser(UserEntry adUserEx)
        {
            // Checks run in the order username, email, password, and the first empty one is the
            // only one logged. A null adUserEx throws here, outside the try, so it is neither
            // logged nor turned into a null result.
            if (String.IsNullOrEmpty(adUserEx.UserName))
            {
                _logDS.Error("CreateUser: Invalid username.");
                return null;
            }

            if (String.IsNullOrEmpty(adUserEx.EmailAddress))
            {
                _logDS.Error("CreateUser: Invalid email.");
                return null;
            }

            if (String.IsNullOrEmpty(adUserEx.Password))
            {
                _logDS.Error("CreateUser: Invalid password."); 
                return null;
            }
            
            // Every public method follows this pattern: a directory fault
            // (FaultException<LANDETRODirectoryException>) is logged and becomes the method's
            // failure value, while any other exception is logged and rethrown. Callers therefore
            // get a failure value for a rejected request, but an exception for transport or local
            // errors.
            try
            {
                // Each call opens its own client and the using block disposes it on every path,
                // including when the service call throws.
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    // The directory generates the guid. The returned native guid is converted with
                    // NativeGuidToGuid before it goes back to the caller.
                    return client.Client.AddUser(adUserEx.ToTalnoVoUser()).NativeGuidToGuid();
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                // The event log ID is logged with the message so the client log entry can be
                // matched to the service's own log.
                _logDS.ErrorFormat("CreateUser: Msg: {0}, {1}", fault.Detail.Message, 
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception eg)
            {
                _logDS.Error("CreateUser: " + eg); 
                throw eg;
            }

            // Only reached after a directory fault, because success returns inside the using block
            // and other exceptions are rethrown.
            return null;
        }
        

        /// <summary>
        /// This function updates an existing user
        /// </summary>
        /// <param name="adUserEx">A AdUserEx instance to be updated into the directory. Must contian both email and Guid</param>
        /// <returns>Return true if succeeded, otherwise failed</returns>
        public bool UpdateUser(UserEntry adUserEx)
        {
            // The user is sent to the service without any local checks. The summary requires both
            // email and guid to be set on adUserEx.
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    client.Client.UpdateUser(adUserEx.ToTalnoVoUser());
                    // True means only that the service call returned without a fault.
                    return true;
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("UpdateUser: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("UpdateUser: " + e);
                throw e;
            }

            return false;
        }


        /// <summary>
        /// Delete a user
        /// </summary>
        /// <param name="userGuid">User guid</param>
        /// <returns>Return true if succeeded, otherwise failed</returns>
        public bool DeleteUser(string userGuid)
        {
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    client.Client.DeleteUser(userGuid);
                    return true;
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("DeleteUser: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("DeleteUser: " + e);
                throw e;
            }

            return false;
        }


        /// <summary>
        /// This function returns user(aduserex class) based on user Guid
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <returns>Return adUserEx that fits </returns>
        public UserEntry GetUser(string userGuid)
        {
            try
            {
                // A directory fault gives null here, so callers cannot tell a missing user from a
                // failed lookup.
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    return client.Client.GetUser(userGuid).ToAdUserEx();
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("GetUser: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("GetUser: " + e);
                throw e;
            }

            return null;
        }


        /// <summary>
        /// Returns the users whose names match startWith, as filtered by GetAllUsers on the
        /// service.
        /// </summary>
        public List<UserEntry> GetUsers(string startWith)
        {
            try
            {
              using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    // The list is filled and returned only after every entry has been converted,
                    // so a failure partway never returns a partial list.
                    var list = new List<UserEntry>();
                    foreach (var user in client.Client.GetAllUsers(startWith))
                    {
                        list.Add(user.ToAdUserEx());
                    }
                    return list;
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("GetUsers: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("GetUsers: " + e); 
                throw e;
            }

            // A directory fault yields an empty list, the same result as no matching users, so
            // callers cannot tell the two apart.
            return new List<UserEntry>();
        }


        /// <summary>
        /// Returns the principal produced by the security service, or null after a directory fault.
        /// </summary>
        public System.Security.Principal.IPrincipal Authenticate(string userName, string password)
        {
            try
            {
                // The security calls use anonymous transport authentication, because the identity
                // being checked is the userName and password pair itself, not the caller's Windows
                // account.
                using (var client = new WCFClient<ISecurity, WindowsClientMessageInspector>(Authentication.Anonymous))
                {
                    return client.Client.Authenticate(userName, password);
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("Authenticate: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("Authenticate: " + e);
                throw e;
            }

            return null;
        }


        /// <summary>
        /// This function validate the user with username and password
        /// </summary>
        /// <param name="userName">username included doman like \user</param>
        /// <param name="password">User's password</param>
        /// <returns>return ture if successed, otherwise failed</returns>
        public bool ValidateCredentials(string userName, string password)
        {
            try
            {
                // A directory fault returns false, the same value as rejected credentials.
                using (var client = new WCFClient<ISecurity, WindowsClientMessageInspector>(Authentication.Anonymous))
                {
                    return client.Client.ValidateCredentials(userName, password);
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("ValidateCredentials: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("ValidateCredentials: " + e);
                throw e;
            }

            return false;
        }
        

        /// <summary>
        /// Reset password with old password and new password with the same username
        /// </summary>
        /// <param name="userName">User's name</param>
        /// <param name="oldPassword">User's old password for validation</param>
        /// <param name="newPassword">User's new password to be reset into the directory</param>
        /// <returns>Return true if succeeded, otherwise failed</returns>
        public bool ResetPassword(string userName, string oldPassword, string newPassword)
        {
            try
            {
                // This reset runs anonymously, unlike ResetPasswordElevated, because the old
                // password is what authorizes the change.
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Anonymous))
                {
                    return client.Client.ResetPassword(userName, oldPassword, newPassword);
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("ResetPassword: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("ResetPassword: " + e);
                throw e;
            }

            return false;
        }


        /// <summary>
        /// Sets a new password for the user without the old password, using Windows authentication.
        /// </summary>
        /// <param name="userName">User's name</param>
        /// <param name="newPassword">User's new password to be reset into the directory</param>
        /// <returns>Return true if succeeded, otherwise failed</returns>
        public bool ResetPasswordElevated(string userName, string newPassword)
        {
            try
            {
                // No old password is sent here, so the change is authorized by the caller's
                // Windows identity on the service side.
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    return client.Client.ResetPasswordElevated(userName, newPassword);
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("ResetPasswordElevated: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception eg)
            {
                _logDS.Error("ResetPasswordElevated: " + eg);
                throw eg;
            }

            return false;
        }


        /// <summary>
        /// This function creates the reset password token
        /// </summary>
        /// <param name="username">The username to verify</param>
        /// <returns>Return password reset token if succeeded, otherwise null</returns>
        public ResetPassword GenerateResetToken(string username)
        {
            // Only CommunicationException is caught below. Any other exception leaves the method
            // without being logged.
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    return client.Client.GenerateResetToken(username);
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                // Unlike the other methods, this log line leaves out the event log ID.
                _logDS.Error("GenerateResetToken: " + fault.Detail.Message);
            }
            catch (CommunicationException e)
            {
                _logDS.Error("GenerateResetToken: " + e);
                throw e;
            }

            return null;
        }


        /// <summary>
        /// This function verifies the token and then sets the password for the username
        /// </summary>
        /// <param name="username">The username to verify</param>
        /// <param name="token">The generated token to be verified</param>
        /// <param name="newPassword">The new password to be set</param>
        /// <returns>Return true if succeeded, otherwise failed</returns>
        public bool ValidateResetToken(string username, string token, string newPassword)
        {
            try
            {
                // Token checking and setting the new password happen in one service call. False
                // covers both a rejected token and a directory fault.
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    return client.Client.ValidateResetToken(username, token, newPassword);
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.Error("ValidateResetToken: " + fault.Detail.Message);
            }
            catch (CommunicationException e)
            {
                _logDS.Error("ValidateResetToken: " + e);
                throw e;
            }

            return false;
        }
        

        /// <summary>
        /// Validates a password based on the password policy
        /// </summary>
        /// <param name="password">The password to validate</param>
        /// <returns>The result of the password validation</returns>
        public PasswordValidation ValidatePassword(string password)
        {
            // This method has no failure value. Directory faults and communication errors are both
            // logged and rethrown, and other exceptions pass through unlogged.
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    return client.Client.ValidatePassword(password);
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.Error("ValidatePassword: " + fault.Detail.Message);
                // A bare throw keeps the original stack trace.
                throw;
            }
            catch (CommunicationException e)
            {
                _logDS.Error("ValidatePassword: " + e);
                throw;
            }
        }


        /// <summary>
        /// This function create a new group
        /// </summary>
        /// <param name="adGroup">The group, its name must be unique in the directory</param>
        /// <returns>return group guid if succeeded, otherwise null</returns>
        public string CreateGroup(GroupEntry adGroup)
        {
            // CommonName is the only field checked locally. The summary requires the name to be
            // unique in the directory, but that is left to the service to enforce. A null adGroup
            // throws before the try and is not logged.
            if (String.IsNullOrEmpty(adGroup.CommonName))
            {
                _logDS.Error("CreateGroup: Invalid AdGroup.");
                return null;
            }

            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    // The returned native guid is converted the same way as in CreateUser.
                    return client.Client.AddGroup(adGroup.ToTalnoVoGroup()).NativeGuidToGuid();
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("CreateGroup: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("CreateGroup: " + e);
                throw e;
            }

            return null;
        }
        

        /// <summary>
        /// Sends the whole group to the service and returns true if no fault occurs, or false after
        /// a directory fault.
        /// </summary>
        public bool UpdateGroup(GroupEntry adGroup)
        {
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    client.Client.UpdateGroup(adGroup.ToTalnoVoGroup());
                    return true;
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("UpdateGroup: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("UpdateGroup: " + e);
                throw e;
            }

            return false;
        }


        /// <summary>
        /// To delete a group
        /// </summary>
        /// <param name="groupGuid">The guid of the group to be deleted</param>
        /// <returns>Return true if succeeded, otherwise failed</returns>
        public bool DeleteGroup(string groupGuid)
        {
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    // True means only that the service raised no fault for this guid.
                    client.Client.DeleteGroup(groupGuid);
                    return true;
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("DeleteGroup: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("DeleteGroup: " + e); 
                throw e;
            }

            return false;
        }


        /// <summary>
        /// This function returns group entry(adGroup class) based on group guid
        /// </summary>
        /// <param name="groupGuid">group guid</param>
        /// <returns>AdGroup</returns>
        public GroupEntry GetGroup(string groupGuid)
        {
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    // Returns null after a directory fault, the same as for a missing group.
                    return client.Client.GetGroup(groupGuid).ToAdGroup();
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("GetGroup: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("GetGroup: " + e); 
                throw e;
            }

            return null;
        }


        /// <summary>
        /// Return a list of group entry objects (AdGroup) filtered by startWith
        /// </summary>
        /// <returns>The list of groups</returns>
        public List<GroupEntry> GetGroups(string startWith)
        {
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    var list = new List<GroupEntry>();
                    // Filtering by startWith is done by GetAllGroups on the service. The list is
                    // returned only after every entry has been converted.
                    foreach (var group in client.Client.GetAllGroups(startWith))
                    {
                        list.Add(group.ToAdGroup());
                    }
                    
                    return list;
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("GetGroups: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("GetGroups: " + e); 
                throw e;
            }

            // A directory fault yields an empty list, the same result as no matching groups.
            return new List<GroupEntry>();
        }
        

        /// <summary>
        /// This function add a user or a group to a group
        /// </summary>
        /// <param name="groupGuid">target group guid</param>
        /// <param name="objectGuid">guid of the user or group</param>
        /// <returns>Return true if succeeded, otherwise failed</returns>
        public bool AddMemberToGroup(string groupGuid, string objectGuid)
        {
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    // The service takes the member first and the group second, which is the
                    // reverse of this method's parameter order. Keep the arguments swapped.
                    client.Client.AddItemToGroup(objectGuid, groupGuid);
                    return true;
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("AddMemberToGroup: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("AddMemberToGroup: " + e); 
                throw e;
            }

            return false;
        }


        /// <summary>
        /// This function remove a user or a group from a group
        /// </summary>
        /// <param name="groupGuid">target group guid</param>
        /// <param name="objectGuid">guid of the user or group</param>
        /// <returns>Return true if succeeded, otherwise failed</returns>
        public bool RemoveMemberFromGroup(string groupGuid, string objectGuid)
        {
            try
            {
                using (var client = new WCFClient<IManagement, WindowsClientMessageInspector>(Authentication.Windows))
                {
                    // Same reversed argument order as AddItemToGroup: the member first, then the
                    // group.
                    client.Client.RemoveItemFromGroup(objectGuid, groupGuid);
                    return true;
                }
            }
            catch (FaultException<LANDETRODirectoryException> fault)
            {
                _logDS.ErrorFormat("RemoveMemberFromGroup: Msg: {0}, {1}", fault.Detail.Message,
                    fault.Detail.GetMessageEventLogID());
            }
            catch (Exception e)
            {
                _logDS.Error("RemoveMemberFromGroup: " + e); 
                throw e;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// One logger named "UserManagement.TALNOVO" is used by every method. It is protected so
        /// derived classes log under the same name.
        /// </summary>
        protected ILogger _logDS = LogManager.GetLogger("UserManagement.TALNOVO");
    }
}
