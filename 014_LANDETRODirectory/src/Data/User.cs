using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Stores the information for a single user in the directory service.
    /// </summary>
    [DataContract]
    public class User : LANDETROEntry
    {
        #region Properties
        /// <summary>The unique username e.g. "bsmith".</summary>
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public string Username { get; set; }

        /// <summary>The password associated with the user entry.</summary>
        [DataMember(Order = 6, EmitDefaultValue = false)]
        public string Password { get; set; }

        /// <summary>Contains the email addresses used in MS Exchange.</summary>
        [DataMember(Order = 7, EmitDefaultValue = false)]
        public List<string> ProxyAddresses { get; set; }

        /// <summary>User's department in the organization</summary>
        [DataMember(Order = 8, EmitDefaultValue = false)]
        public string Department { get; set; }

        /// <summary>User's office</summary>
        [DataMember(Order = 9, EmitDefaultValue = false)]
        public string Office { get; set; }

        /// <summary>Title or position.</summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public string Title { get; set; }

        /// <summary>The phone number where the user's phone is installed.</summary>
        [DataMember(Order = 11, EmitDefaultValue = false)]
        public string Phone { get; set; }

        /// <summary>The physical address for the user.</summary>
        [DataMember(Order = 12, EmitDefaultValue = false)]
        public string Address { get; set; }

        /// <summary>Contains a comma-separated list of the user's fax numbers.</summary>
        [DataMember(Order = 13, EmitDefaultValue = false)]
        public string Fax { get; set; }

        /// <summary>Determines if the user account has expired.</summary>
        [DataMember(Order = 14, EmitDefaultValue = false)]
        public bool IsExpired { get; set; }

        /// <summary>Determnines if the user account is locked.</summary>
        [DataMember(Order = 15, EmitDefaultValue = false)]
        public bool IsLocked { get; set; }

        /// <summary>Determines if the user account has the right to never change its password (bypasses password group policy).</summary>
        [DataMember(Order = 16, EmitDefaultValue = false)]
        public bool PasswordNeverExpires { get; set; }

        /// <summary>Determins if the password must be changed at the domain's next logon.</summary>
        [DataMember(Order = 17, EmitDefaultValue = false)]
        public bool PasswordMustBeChanged { get; set; }

        /// <summary>User's first name</summary>
        [DataMember(Order = 18, EmitDefaultValue = false)]
        public string FirstName { get; set; }

        /// <summary>User's last name</summary>
        [DataMember(Order = 19, EmitDefaultValue = false)]
        public string LastName { get; set; }

        /// <summary>User's company name.</summary>
        [DataMember(Order = 20, EmitDefaultValue = false)]
        public string Company { get; set; }

        /// <summary>User's mobile phone number</summary>
        [DataMember(Order = 21, EmitDefaultValue = false)]
        public string Mobile { get; set; }
        #endregion
    }
}
