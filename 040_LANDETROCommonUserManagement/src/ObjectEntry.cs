namespace LANDETRO.Common.UserManagement
{
    public class ObjectEntry
    {
        public string Id { get; set; }

        public ObjectType ObjectType { get; set; }

        /// <summary>
        /// Plain string with no check here that a matching hierarchy node exists.
        /// </summary>
        public string HierarchyId { get; set; }
    }
}
