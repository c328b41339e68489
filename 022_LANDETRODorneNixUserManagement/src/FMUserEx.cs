using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// User with option to create in Directory Service
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C413F565-12D0-4213-A709-62909B2EB64A")]
    [DataContract(Namespace = "LANDETRO.DorneNix.UserManagement")]
    public class FMUserEx : FMUser, IFMUserEx
    {
        /// <summary>
        /// Checks if the user account is expired or not
        /// </summary>
        [DataMember]
        public bool IsExpired { get; set; }

        /// <summary>
        /// Checks if the account is revoked or locked out
        /// </summary>
        [DataMember]
        public bool IsLocked { get; set; }

        /// <summary>
        /// The password is a serialized member, so it is sent in clear form in every message that
        /// carries an FMUserEx.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// PasswordNeverExpires and PasswordMustBeChanged are separate flags, and nothing in this
        /// type stops both from being set.
        /// </summary>
        [DataMember]
        public bool PasswordNeverExpires { get; set; }

        [DataMember]
        public bool PasswordMustBeChanged { get; set; }
    }
}
