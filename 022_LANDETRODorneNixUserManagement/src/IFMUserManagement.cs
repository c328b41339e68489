using System;
using System.Linq;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// The Guid fixes the COM identity of the same interface that WCF exposes as a service
    /// contract.
    /// </summary>
    [Guid("8F3ADFF9-5536-486E-B63D-B277198199A2")]
    [ServiceContract(Namespace="LANDETRO.DorneNix.UserManagement")]
    public interface IFMUserManagement
    {
        /// <summary>
        /// CleanUp has no OperationContract, so WCF clients cannot call it. Only in-process and COM
        /// callers can.
        /// </summary>
        void CleanUp();

        #region General Methods
        
        /// <summary>
        /// Tells callers which backend (AD, SMTPDB or TALNOVO) answers the other operations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        DSType GetDirectoryServiceType();

        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        bool IsLandetroDirectoryInstalled();

        #endregion General Methods

        /// <summary>
        /// Adds external Sid/Guid (AD Object)
        /// </summary>
        /// <param name="objectId">Sid/Guid of object</param>
        /// <param name="permissionSet">set of permissions</param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMObject AddFMObject(string objectId, FMPermissionSet permissionSet);

        /// <summary>
        /// From LANDETRO Directory
        /// </summary>
        /// <param name="objectId"></param>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        void RemoveFMObject(string objectId);

        /// <summary>
        /// Removes the permissions, not the whole object
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="permissionSet"></param>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        void RemoveFMObjectPermission(string objectId, FMPermissionSet permissionSet);

        /// <summary>
        /// Retrieves effective FM Permissions for given Sid/Guid
        /// </summary>
        /// <param name="objectId">Sid/Guid of object</param>
        /// <returns>FMPermissions</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMPermissions GetFMObjectEffectivePermissions(string objectId);

        /// <summary>
        /// Retrieves objects direct permissions if any.
        /// </summary>
        /// <param name="objectId">Sid/Guid of object</param>
        /// <returns>FMPermissions</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMPermissions GetFMObjectPermissions(string objectId);

        /// <summary>
        /// Retrieves objects direct permissions if any.
        /// </summary>
        /// <param name="objectId">Sid/Guid of object</param>
        /// <returns>FMPermissions</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMPermissions GetFMObjectPermissionsEx(string objectId, FMGroup[] memberOfs);

        /// <summary>
        /// Retrieves basic information about object
        /// </summary>
        /// <param name="objectId">Sid/Guid of object</param>
        /// <returns>FMObject</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMObject GetFMObject(string objectId);

        /// <summary>
        /// Searches for FMObject
        /// </summary>
        /// <param name="searchType"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMObject SearchForFMObject(FMSearchType searchType, string filter);

        /// <summary>
        /// Searches for FMObject
        /// </summary>
        /// <param name="searchType"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMObject SearchForFMObjectEx(FMSearchType searchType, string filter);

        /// <summary>
        /// Extracts user information
        /// </summary>
        /// <param name="userId">Sid/Guid</param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMUser GetFMUser(string userId);

        /// <summary>
        /// Extracts user information based on parameter
        /// </summary>
        /// <param name="searchType">Search Type</param>
        /// <param name="filter">Filter</param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMUser SearchForFMUser(FMSearchType searchType, string filter);

        /// <summary>
        /// Extracts user information based on parameter
        /// </summary>
        /// <param name="searchType">Search Type</param>
        /// <param name="filter">Filter</param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMUser SearchForFMUserEx(FMSearchType searchType, string filter);

        /// <summary>
        /// Extracts all objects user information set in AD
        /// </summary>
        /// <returns>FMUser or FMGroup</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMObject[] GetAllFMObjects();

        /// <summary>
        /// Returns all users configured in DorneNix
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMUser[] GetAllFMUsers(bool resolveGroups);

        /// <summary>
        /// Returns all groups configured in DorneNix
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMGroup[] GetAllFMGroups(bool resolveGroups);

        /// <summary>
        /// Extracts all object information set in AD that belongs to given DorneNix permission set
        /// </summary>
        /// <param name="permissionSet">Permission Set</param>
        /// <returns>FMUser or FMGroup</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMObject[] GetFMObjects(FMPermissionSet permissionSet);

        /// <summary>
        /// Extracts all users information set in AD that belongs to given DorneNix permission set
        /// </summary>
        /// <param name="permissionSet">Permission Set</param>
        /// <returns>FMUser or FMGroup</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMUser[] GetFMUsers(FMPermissionSet permissionSet, bool resolveGroups);

        /// <summary>
        /// Extracts all groups information set in AD that belongs to given DorneNix permission set
        /// </summary>
        /// <param name="permissionSet">Permission Set</param>
        /// <returns>FMUser or FMGroup</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMGroup[] GetFMGroups(FMPermissionSet permissionSet, bool resolveGroups);

        /// <summary>
        /// Returns number of object that belongs to given DorneNix permission set
        /// </summary>
        /// <param name="permissionSet">Permission Set</param>
        /// <returns>total number of objects</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        int GetFMObjectCount(FMPermissionSet permissionSet);

        /// <summary>
        /// Returns number of users that belongs to given DorneNix permission set
        /// </summary>
        /// <param name="permissionSet">Permission Set</param>
        /// <returns>total number of users</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        int GetFMUserCount(FMPermissionSet permissionSet, bool resolveGroups);

        #region Filters

        /// <summary>
        /// According to MSDN : http://msdn.microsoft.com/en-us/library/ms675097(VS.85).aspx two seprate search is required for
        /// 
        /// *Default Search Clause*
        /// objectClass=user AND (|(sAMAccountName=fm.*)(sAMAccountName=landetro.fmusers.*))
        /// 
        /// OR Group 
        /// 
        /// Is done in two different calls to better control the results. 
        /// 
        /// This filter returns group Sid only
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        string[] GetFMObjectSid(FMSearchType searchType, string filter);

        /// <summary>
        /// Retrieves user's in given group
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMUser[] GetFMGroupUsers(string groupId);

        /// <summary>
        /// Retrieves groups's in given group
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMGroup[] GetFMGroupGroups(string groupId);

        /// <summary>
        /// Returns a list of groups that given object belongs to
        /// </summary>
        /// <param name="objectId">Sid/Guid</param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMGroup[] GetFMObjectMemberOf(string objectId);

        #endregion Filters

        #region Utilities

        /// <summary>
        /// Sends a welcome user email to the user with the given id
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        bool SendWelcomeEmailUsingId(string userId);

        /// <summary>
        /// Sends a welcome user email to the given FMUser.
        /// This is just helper function and may get removed.
        /// Do NOT call from outside DorneNix, as FMUser passed must have EmailAddress, 
        /// Description and CommonName field set
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        bool SendWelcomeEmail(FMObject user);

        /// <summary>
        /// Creates a user with a default permission set and returns a string identifier. Every
        /// operation reports failures through an FMUserManagementException fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        string CreateFMUser(FMUserEx user, FMPermissionSet defaultPermissionSet);

        /// <summary>
        /// Creats the user in TALNOVO with given default permission set.
        /// Returns Sid.
        /// </summary>
        /// <param name="user">FMUser</param>
        /// <param name="defaultPermissionSet">Default permissions to add to the user</param>
        /// <returns>Sid</returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        string CreateTALNOVOAdministrator(FMUserEx user, FMPermissionSet defaultPermissionSet);


        /// <summary>
        /// The user to update is identified by the fields of the FMUserEx that is passed in.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        void UpdateFMUser(FMUserEx user);

        /// <summary>
        /// Removes from TALNOVO only
        /// </summary>
        /// <param name="userId"></param>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        void DeleteFMUser(string userId);

        /// <summary>
        /// Returns the extended record, including its account state and password fields.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMUserEx GetFMUserEx(string userId);

        #endregion Utilites


        /// <summary>
        /// Lists users only from the embedded TALNOVO directory.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMUserEx[] GetAllTALNOVOUsers();

        /// <summary>
        /// Lists groups only from the embedded TALNOVO directory.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        FMGroup[] GetAllTALNOVOGroups();

        #region Authentication

        /// <summary>
        /// Hidden from COM because FMPrincipal is not COM-visible. The returned identity stops
        /// authenticating after four hours.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        [ComVisible(false)]
        FMPrincipal Authenticate(string username, string password);

        /// <summary>
        /// For Web Service use only. Method checks only credentials and nothing else.
        /// Use COM Authentication Method for security and role checks with less hit
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        bool ValidateCredentials(string username, string password);

        /// <summary>
        /// Validates the password
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        PasswordValidation ValidatPassword(string password);

        /// <summary>
        /// Resets the password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        bool ResetPassword(string userName, string oldPassword, string newPassword);

        /// <summary>
        /// Sets a new password without the old one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        void ResetPasswordElevated(string userName, string newPassword);
        
        /// <summary>
        /// Resets password using email
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        bool ResetPasswordByMail(string userName);

        /// <summary>
        /// Completes a password reset with a token, such as one issued through ResetPasswordByMail.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FMUserManagementException))]
        bool SetPasswordBytoken(string username, string token, string newPassword);

        #endregion Authentication
    }
}
