using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// This type is hidden from COM. COM callers use the other authentication paths.
    /// </summary>
    [ComVisible(false)]
    [DataContract(Namespace = "LANDETRO.DorneNix.UserManagement")]
    public class FMIdentity : IIdentity
    {
        /// <summary>
        /// The private field is a DataMember so the flag survives serialization, even though the
        /// public property has no setter.
        /// </summary>
        [DataMember]
        private bool isAuthenticated = false;

        #region Constructors

        /// <summary>
        /// Creates an identity with the given details
        /// </summary>
        /// <param name="isAuthenticated"></param>
        /// <param name="name"></param>
        /// <param name="guid"></param>
        /// <param name="email"></param>
        /// <param name="permissions"></param>
        /// <param name="license"></param>
        public FMIdentity(bool isAuthenticated, string name, string guid, string email, FMPermissions permissions, FMLicense license)
        {
            // CreatedDate is local time and is the start of the four-hour validity window. A
            // deserialized identity keeps its original time, so it cannot be renewed by sending it
            // across the wire.
            this.CreatedDate = DateTime.Now;
            this.isAuthenticated = isAuthenticated;
            this.Name = name;
            this.Guid = guid;
            this.Email = email;
            this.Permissions = permissions;
            this.License = license;
        }
        /// <summary>
        /// Creates an identity without user details
        /// </summary>
        /// <param name="isAuthenticated"></param>
        public FMIdentity(bool isAuthenticated)
        {
            this.CreatedDate = DateTime.Now;
            this.isAuthenticated = isAuthenticated;
            // Empty strings rather than null let callers read these properties without null
            // checks.
            this.Name = string.Empty;
            this.Guid = string.Empty;
            this.Email = string.Empty;
            // NotSet is zero, so an identity built this way holds no permission flags.
            this.Permissions = FMPermissions.NotSet;
            this.License = FMLicense.NotSet;
        }
        #endregion Constructors

        /// <summary>
        /// Authentication type string
        /// </summary>
        public string AuthenticationType
        {
            // This is a fixed label, not tied to any real authentication handler.
            get { return "FM\\Forms"; }
        }

        /// <summary>
        /// Checks if the login is authenticated or expired
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                // Expiry is checked first, so a stale identity reads as unauthenticated even when
                // it was created authenticated.
                if (this.IsExpired)
                    return false;

                return isAuthenticated;
            }
        }
        
        /// <summary>
        /// Checks if the identity is older than four hours
        /// </summary>
        public bool IsExpired
        {
            get 
            {
                // The identity is valid only while now is strictly before CreatedDate plus four
                // hours. At exactly four hours it counts as expired. For example, created at
                // 09:00, it reads expired from 13:00.
                if (this.CreatedDate.AddHours(4) > DateTime.Now)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The private setters are still written by DataContractSerializer during deserialization.
        /// </summary>
        [DataMember]
        public DateTime CreatedDate { get; private set; }
        [DataMember]
        public string Name { get; private set; }
        [DataMember]
        public string Guid { get; private set; }
        [DataMember]
        public string Email { get; private set; }
        [DataMember]
        public FMPermissions Permissions { get; private set; }
        [DataMember]
        public FMLicense License { get; private set; }
    }
}
