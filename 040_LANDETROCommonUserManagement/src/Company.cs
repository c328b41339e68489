using System;

namespace LANDETRO.Common.UserManagement
{
    /// <summary>
    /// A company, the top of a hierarchy tree. CreationDate is set by the database when the row is
    /// inserted.
    /// </summary>
    public class Company
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public DateTime CreationDate { get; set; }
    }
}
