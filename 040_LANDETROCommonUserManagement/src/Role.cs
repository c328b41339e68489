using System.Collections.Generic;

namespace LANDETRO.Common.UserManagement
{
    public class Role
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Not initialised here, so it stays null until assigned.
        /// </summary>
        public List<RolePermissions> Permissions { get; set; }
    }

    /// <summary>
    /// Uses public fields rather than properties, unlike the other records.
    /// </summary>
    public class RolePermissions
    {
        public string ProductId;

        public long AllowedPermissions;

    }
}
