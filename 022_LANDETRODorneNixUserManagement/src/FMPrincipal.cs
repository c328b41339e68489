using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// This type is hidden from COM and is returned only by Authenticate over WCF.
    /// </summary>
    [ComVisible(false)]
    [DataContract(Namespace = "LANDETRO.DorneNix.UserManagement")]
    public class FMPrincipal : IPrincipal
    {
        private FMIdentity _identity;
        /// <summary>
        /// Permissions are copied from the identity when the principal is built. Later checks read
        /// this copy, not the identity.
        /// </summary>
        private FMPermissions _permissions;

        #region Constructors
        public IIdentity Identity
        {
            get
            {
                // This exposes the same instance as FMIdentity, typed as the framework interface.
                return this._identity as IIdentity;
            }
        }

        [DataMember]
        public FMIdentity FMIdentity
        {
            get
            {
                return this._identity;
            }
            private set
            {
                this._identity = value;
            }
        }

        /// <summary>
        /// A null identity throws here, because its Permissions are read straight away.
        /// </summary>
        public FMPrincipal(FMIdentity identity)
        {
            this._identity = identity;
            this._permissions = identity.Permissions;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (this._identity != null)
                this._permissions = this._identity.Permissions;
        }
        #endregion Constructors

        /// <summary>
        /// Checks if user is in given role
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public bool IsInRole(string role)
        {
            FMPermissions permCode;
            // The parse is case-insensitive and also accepts numeric text and comma-separated
            // names. For example, "administrator,lineaccess" parses to 5, and a role held only
            // partly fails the flag check. An unknown name returns false.
            bool success = Enum.TryParse(role, true, out permCode);

            // "NotSet" parses to 0, and HasFlag(0) is always true, so that role name always
            // succeeds.
            return (success && IsInRole(permCode));
        }

        /// <summary>
        /// Checks if user is in given role
        /// </summary>
        /// <param name="permission"></param>
        /// <returns></returns>
        public bool IsInRole(FMPermissions permission)
        {
            // use .NET 4.0 HasFlag Method
            return this._permissions.HasFlag(permission);
        }

        /// <summary>
        /// checks if the use is in any of the given roles
        /// </summary>
        /// <param name="permission"></param>
        /// <returns></returns>
        public bool IsAnyRole(params FMPermissions[] permission)
        {
            // Each flag is tested on its own, so passing a whole set such as
            // Administrator|LineAccess needs every bit of it. An empty array returns false.
            foreach (FMPermissions p in permission)
            {
                if (this._permissions.HasFlag(p))
                    return true;
            }

            return false;
        }
    }
}
