using System.Collections.Generic;
using System.ServiceModel;
using LANDETRO.Directory.Base;
using LANDETRO.Directory.Data;

namespace LANDETRO.Directory.API
{
    /// <summary>
    /// Management Service, used for managing the directory service.
    /// </summary>
    [ServiceContract()]
    public interface IManagement
    {
        /// <summary>
        /// Unlock's a users account that has been previously been locked due to multiple incorrect password attempt.  Uses an elevated context
        /// that does not require the user to know their own combination to succesfully complete this action.
        /// </summary>
        /// <param name="userGuid">The user GUID.</param>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "UnlockAccount")]
        void UnlockAccount(string userGuid);

        /// <summary>
        /// Resets the password.
        /// </summary>
        /// <param name="userName"> </param>
        /// <param name="newPassword">The new password.</param>
        /// <returns></returns>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "ResetPasswordElevated")]
        bool ResetPasswordElevated(string userName, string newPassword);

        /// <summary>
        /// Resets the password.
        /// </summary>
        /// <param name="userName">The user's name used for identification.</param>
        /// <param name="oldPassword">The old password that is being replaced.  Need to verify this value matches the source for reset authorization</param>
        /// <param name="newPassword">The new password.</param>
        /// <returns>bool representing whether the password was properly reset.</returns>
        [OperationContract(Name = "ResetPassword")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        bool ResetPassword(string userName, string oldPassword, string newPassword);

        /// <summary>
        /// Generates the reset token.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns></returns>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "GenerateResetToken")]
        LANDETRO.Directory.Base.Data.ResetPassword GenerateResetToken(string username);

        /// <summary>
        /// Validates the reset token.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="token">The token.</param>
        /// <param name="newPassword">The new password.</param>
        /// <returns></returns>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "ValidateResetToken")]
        bool ValidateResetToken(string username, string token, string newPassword);

        /// <summary>
        /// Adds the user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        [OperationContract(Name = "AddUser")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        string AddUser(User user);

        /// <summary>
        /// Creates the user and adds it to each group named by GUID. The return value is a string,
        /// as with AddUser.
        /// </summary>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "AddUserWithGroups")]
        string AddUserWithGroups(User user, string[] groupsGuids);

        /// <summary>
        /// Deletes the user.
        /// </summary>
        /// <param name="userGuid">The user GUID.</param>
        [OperationContract(Name = "DeleteUser")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        void DeleteUser(string userGuid);

        /// <summary>
        /// Updates the user.
        /// </summary>
        /// <param name="user">The user.</param>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "UpdateUser")]
        void UpdateUser(User user);

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <param name="userGuid">The user GUID.</param>
        /// <returns></returns>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "GetUser")]
        User GetUser(string userGuid);

        /// <summary>
        /// Gets all users.
        /// </summary>
        /// <param name="startsWith">The starts with.</param>
        /// <returns></returns>
        [OperationContract(Name = "GetAllUsers")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        List<User> GetAllUsers(string startsWith);


        /// <summary>
        /// Gets all users in group.
        /// </summary>
        /// <param name="groupGuid">The group GUID.</param>
        /// <returns></returns>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "GetAllUsersInGroup")]
        List<User> GetAllUsersInGroup(string groupGuid);

        /// <summary>
        /// Gets all items in group.
        /// </summary>
        /// <param name="groupGuid">The group GUID.</param>
        /// <returns></returns>
        [OperationContract(Name = "GetAllItemsInGroup")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        List<LANDETROEntry> GetAllItemsInGroup(string groupGuid);

        /// <summary>
        /// Adds the group.
        /// </summary>
        /// <param name="group">The group.</param>
        [OperationContract(Name = "AddGroup")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        string AddGroup(Group group);

        /// <summary>
        /// Deletes the group.
        /// </summary>
        /// <param name="groupGuid">The group GUID.</param>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "DeleteGroup")]
        void DeleteGroup(string groupGuid);

        /// <summary>
        /// Updates the group.
        /// </summary>
        /// <param name="group">The group.</param>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "UpdateGroup")]
        void UpdateGroup(Group group);

        /// <summary>
        /// Returns the group that holds directory administrators, resolved by the service, so
        /// callers need not know its GUID.
        /// </summary>
        [OperationContract(Name = "GetLANDETROAdminGroup")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        LANDETRO.Directory.Data.Group GetLANDETROAdminGroup();

        /// <summary>
        /// Gets the group.
        /// </summary>
        /// <param name="groupGuid">The group GUID.</param>
        /// <returns></returns>
        [OperationContract(Name = "GetGroup")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        Group GetGroup(string groupGuid);

        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <param name="startsWith">The starts with.</param>
        /// <returns></returns>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "GetAllGroups")]
        List<Group> GetAllGroups(string startsWith);

        /// <summary>
        /// Gets all groups for user.
        /// </summary>
        /// <param name="userGuid">The user GUID.</param>
        /// <returns></returns>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "GetAllGroupsForUser")]
        List<Group> GetAllGroupsForUser(string userGuid);

        /// <summary>
        /// Adds the item to group.
        /// </summary>
        /// <param name="itemGuid">The item GUID.</param>
        /// <param name="groupGuid">The group GUID.</param>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "AddItemToGroup")]
        void AddItemToGroup(string itemGuid, string groupGuid);

        /// <summary>
        /// Removes the item from group.
        /// </summary>
        /// <param name="itemGuid">The item GUID.</param>
        /// <param name="groupGuid">The group GUID.</param>
        [OperationContract(Name = "RemoveItemFromGroup")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        void RemoveItemFromGroup(string itemGuid, string groupGuid);

        /// <summary>
        /// Has no fault contract. Any failure reaches the client as a generic fault, not as
        /// LANDETRODirectoryException.
        /// </summary>
        [OperationContract(Name = "GetSchemaVersion")]
        int GetSchemaVersion();

        /// <summary>
        /// Has no fault contract, so errors arrive as untyped faults. A client can compare this
        /// value with its own build before calling other operations.
        /// </summary>
        [OperationContract(Name = "GetAPIVersion")]
        string GetAPIVersion();

        /// <summary>
        /// Validates the password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        [OperationContract(Name = "ValidatePassword")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        PasswordValidation ValidatePassword(string password);

        /// <summary>
        /// Gets the talnovo web address.
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "GetTALNOVOWebsiteAddress")]
        string GetTALNOVOWebsiteAddress();

        /// <summary>
        /// Gets the LDAP URL.
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "GetLDAPUrl")]
        string GetLDAPUrl();

        /// <summary>
        /// Gets the LDAP base URL.
        /// </summary>
        /// <returns></returns>
        [OperationContract(Name = "GetLDAPBaseUrl")]
        string GetLDAPBaseUrl();
    }
}
