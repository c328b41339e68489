using System;
using System.Runtime.Serialization;

namespace LANDETRO.Directory.Base.Data
{
    /// <summary>
    /// Stores the information for resetting the password of an entry.
    /// </summary>
    [DataContract]
    public class ResetPassword
    {
        #region Members
        /// <summary>Holds the unique name used to identify the enry.</summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string Username { get; set; }

        /// <summary>Holds the token used to send the reset email.</summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string Token { get; set; }

        /// <summary>Holds the displayname of the entry.</summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string DisplayName { get; set; }

        /// <summary>Holds the primary email address of the entry.</summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public string PrimaryEmail { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Parameterless constructor for callers that set the properties one by one. Every member
        /// stays null until set, and null members are left out of the serialized form because
        /// EmitDefaultValue is false.
        /// </summary>
        public ResetPassword()
        {
        }

        /// <summary>
        /// Stores the four values as given, with no checks; a null or empty argument is kept as is.
        /// </summary>
        public ResetPassword(String username, String token, String displayName, String primaryEmail)
        {
            this.Username = username;
            this.Token = token;
            this.DisplayName = displayName;
            this.PrimaryEmail = primaryEmail;
        }
        #endregion
    }
}
