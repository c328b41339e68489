using LANDETRO.Common;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Relative distinguished-name fragments rather than full paths, so each implementation must
    /// append its own directory root before binding to them.
    /// </summary>
    public static class Containers
    {
        #region Constants
        /// <summary>
        /// Specifies the AD container (CN) for the Readers group, used by the individual implementations.
        /// </summary>
        public const string CNReadersGroupAD = "CN=Readers,CN=Roles";

        /// <summary>
        /// Specifies the AD container (CN) for the Users group, used by the individual implementations.
        /// </summary>
        public const string CNUsersGroupAD = "CN=Users,CN=Roles";

        /// <summary>
        /// Specifies the AD container (OU) for the LANDETRO users group, used by the individual implementations.
        /// </summary>
        public const string CNUsersLANDETROContainer = "CN=LANDETROUsers";

        /// <summary>
        /// Specifies the AD container (OU) for the LANDETRO user groups, used by the individual implementations.
        /// </summary>
        public const string CNGroupsLANDETROContainer = "CN=LANDETROGroups";

        /// <summary>
        /// Defines the name of the LANDETRO Administrators group.
        /// </summary>
        public const string LANDETROAdminGroupName = "LANDETROAdministrators";
        #endregion
    }

    /// <summary>
    /// Error codes for the WCF clients and services, numbered from 6101 upward; Empty is zero so a
    /// default-initialized value never matches a real error.
    /// </summary>
    public enum WCFError : int
    {
        /// <summary>
        /// Generic "null" value that is never applicable.
        /// </summary>
        Empty = 0,

        /// <summary>
        /// Catch-all for a failure no other member describes; callers check specific codes before
        /// treating a result as Unknown.
        /// </summary>
        Unknown = 6101,

        /// <summary>
        /// In IWCFClient, the initialization of the WCF client failed too often.
        /// </summary>
        InitRetriesFailed = 6102,

        /// <summary>
        /// In IWCFClient, the settings for the client could not be loaded.
        /// </summary>
        SettingsLoadFailed = 6103,

        /// <summary>
        /// In IWCFClient, the settings specify an assembly name that could not be found.
        /// </summary>
        AssemblyNotFound = 6104,

        /// <summary>
        /// In IWCFClient, the settings specify a type that could not be found.
        /// </summary>
        TypeNotFound = 6105,

        /// <summary>
        /// In IWCFClient, the settings specify a type that is not supported.
        /// </summary>
        TypeNotSupported = 6106,

        /// <summary>
        /// In IWCFClient, the client could not successfully initialize.
        /// </summary>
        InitFailed = 6107,

        /// <summary>
        /// In IWCFService, the service publish has failed.
        /// </summary>
        PublishFailed = 6108,

        /// <summary>
        /// In IWCFService, a path pointing to a config section has failed.
        /// </summary>
        EndPointReferenceNotFound = 6109,

        /// <summary>
        /// In IWCFClient, the settings were not found.
        /// </summary>
        WCFClientSettingsFileNotFound = 6110,

        /// <summary>
        /// In IWCFClient, the principal for the client has not been set.
        /// </summary>
        PrincipalIdentityNotSet = 6111,

        /// <summary>
        /// In IWCFClient, the client's principal could not be set.
        /// </summary>
        PrincipalCouldNotBeSet = 6112,
    }
}
