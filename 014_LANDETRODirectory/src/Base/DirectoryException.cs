using System;
using System.Runtime.Serialization;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// The main exception. Specialized locaalized exception with unique event codes and log.
    /// </summary>
    [Serializable]
    public class LANDETRODirectoryException : LANDETRO.Common.LocalizedException
    {
        /// <summary>
        /// Every localized ID starts with this prefix and a dot; e.g. UserNotFound gives
        /// "ERROR.GFIDIRECTORY.UserNotFound". Changing the prefix changes every lookup key.
        /// </summary>
        protected string LocalizedPrefix
        {
            get
            {
                return "ERROR.GFIDIRECTORY";
            }
        }

        #region Constructor(s)

        /// <summary>
        /// Reports Unknown with event ID 1000, the same number as LANDETRODirectoryError.Unknown.
        /// </summary>
        public LANDETRODirectoryException()
            : base(LANDETRODirectoryError.Unknown.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + LANDETRODirectoryError.Unknown.ToString();
            iEventID = 1000;
        }


        /// <summary>
        /// The event ID is the numeric value of the PasswordValidation member, and the localized ID
        /// uses its name after the prefix.
        /// </summary>
        public LANDETRODirectoryException(PasswordValidation error)
            : base(error.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }


        /// <summary>
        /// The event ID is the enum value, e.g. UserNotFound gives 1003. The members after
        /// PasswordHistConflict have no explicit value, so they run from 1024
        /// (PrincipalPasswordChanged) to 1028 (TokenExpired). Inserting a member above them shifts
        /// their event IDs and breaks any handling keyed on those numbers.
        /// </summary>
        public LANDETRODirectoryException(LANDETRODirectoryError error)
            : base(error.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }

        /// <summary>Custom constructor to provide a specific error for better localization</summary>
        /// <param name="error">String to write to event log and localize into PrettyName for given app</param>
        public LANDETRODirectoryException(string error)
            : base(error.ToString())
        {
            // The text is appended to the prefix unchanged, so it must match a localization key.
            // The event ID falls back to 1000. error must not be null, because the base call runs
            // error.ToString() first.
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = 1000;
        }

        public LANDETRODirectoryException(LANDETRODirectoryError error, Exception inner)
            : base(error.ToString(), inner)
        {
            // Keeps the inner exception while using the same ID rules as the single-argument enum
            // constructor.
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }

        /// <summary>Deserialization constructor</summary>
        /// <param name="info">Name & Value pair info of original object</param>
        /// <param name="context">Context surroudings of original object</param>
        protected LANDETRODirectoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public LANDETRODirectoryException(string error, Exception inner)
            : base(error.ToString(), inner)
        {
            // Same rules as the string constructor; a null error throws before the inner exception
            // is stored.
            strLocalizedID = LocalizedPrefix + '.' + error;
            iEventID = 1000;
        }

        #endregion
    }

    /// <summary>
    /// The direcotory exception error code list.
    /// </summary>
    [Serializable]
    public enum LANDETRODirectoryError
    {
        /// <summary>Empty object</summary>
        Empty = 0,

        /// <summary>We don't know what happened, this is bad</summary>
        Unknown = 1000,

        /// <summary>We were not provided with the proper information to bind to the directory</summary>
        MissingBindingData = 1001,

        /// <summary>Creating the user failed</summary>
        FailedToCreateUser = 1002,

        /// <summary> Username not found when resetting password </summary>
        UserNotFound = 1003,

        /// <summary>A delete operation failed</summary>
        DeleteOperationFailed = 1004,

        /// <summary>Directory could not provide the requested item for some reason.</summary>
        FailedToBind = 1005,

        /// <summary>The group was not found</summary>
        GroupNotFound = 1006,

        /// <summary>The entry was not found</summary>
        EntryNotFound = 1007,

        /// <summary>A general error occurred during an operation.</summary>
        FailedToRetrieve = 1008,

        /// <summary>Deleting an item failed</summary>
        FailedToDeleteItem = 1009,

        /// <summary>Adding an item failed</summary>
        FailedToAddItem = 1010,

        /// <summary>Updating an item failed</summary>
        FailedToUpdateItem = 1011,

        /// <summary>We were not provided with a required piece of information.</summary>
        NullValueProvided = 1012,

        /// <summary>The external group is no longer present in the directory service.</summary>
        ExternalGroupProvided = 1013,

        /// <summary>invalid format</summary>
        InvalidData = 1014,

        /// <summary> Reset of password failed </summary>
        FailedToResetPassword = 1015,

        /// <summary>Underlying auth operation failed</summary>
        AuthenticationFailed = 1016,

        ///<summary>The requsted operation is not available with this version or configuration.</summary>
        NotSupportedOperation = 1017,

        /// <summary>Request to unlock user account failed</summary>
        FailedToUnlockAccount = 1018,

        /// <summary>The user account is locked out</summary>
        UserLockedOut = 1019,

        /// <summary>The user account has expired</summary>
        UserExpired = 1020,

        /// <summary>The user must change password at next logon</summary>
        UserPasswordMustBeChanged = 1021,

        /// <summary>We detected an attempt at a recursive nested group (a parent as a member of itself)</summary>
        RecursiveNestingNotAllowed = 1022,

        /// <summary>Password Policy - a password that matches the value stored in the history policy's want.</summary>
        PasswordHistConflict = 1023,

        /// <summary>User Password has changed</summary>
        PrincipalPasswordChanged,

        /// <summary>A function that can only run as a member of the administrators group.</summary>
        NotLocalAdministrator,

        /// <summary> Password Policy - User can not change password until (min time password age) has passed.</summary>
        PasswordTooRecent,

        /// <summary>The token is not valid</summary>
        TokenInvalid,

        /// <summary>The link is not valid.</summary>
        TokenExpired
    }
}
