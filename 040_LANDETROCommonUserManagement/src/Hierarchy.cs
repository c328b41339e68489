using System;

namespace LANDETRO.Common.UserManagement
{
    /// <summary>
    /// Plain data node with no validation; Id, CompanyId and ParentId may each be null.
    /// </summary>
    public class Hierarchy
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public HierarchyType Type { get; set; }

        public string CompanyId { get; set; }

        public string ParentId { get; set; }
    }
}
