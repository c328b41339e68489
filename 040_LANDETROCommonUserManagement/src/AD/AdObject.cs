using System.Collections.Generic;

namespace LANDETRO.Common.UserManagement.AD
{
    /// <summary>
    /// What a user and a group of a directory (Active Directory or the embedded directory) share.
    /// ObjectGuid is the hyphenated form of the directory's id.
    /// </summary>
    public class AdObject
    {
        public ObjectType ObjectType { get; set; }

        public string ObjectGuid { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>
        /// The other e-mail addresses of the object, without their "smtp:" prefix.
        /// </summary>
        public List<string> ProxyAddresses { get; set; }
    }

    /// <summary>
    /// A group of a directory.
    /// </summary>
    public class AdGroup : AdObject
    {
        public string CommonName { get; set; }
    }

    /// <summary>
    /// A user of a directory with its account state and the password used to create or update it.
    /// </summary>
    public class AdUserEx : AdObject
    {
        public string UserName { get; set; }

        public string Title { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Address { get; set; }

        public string Phone { get; set; }

        public string Fax { get; set; }

        public string Company { get; set; }

        public string Department { get; set; }

        public string Office { get; set; }

        public string Mobile { get; set; }

        public bool IsExpired { get; set; }

        public bool IsLocked { get; set; }

        public string Password { get; set; }

        public bool PasswordNeverExpires { get; set; }

        public bool PasswordMustBeChanged { get; set; }
    }
}
