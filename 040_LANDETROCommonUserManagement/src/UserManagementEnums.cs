namespace LANDETRO.Common.UserManagement
{
    /// <summary>
    /// Members take implicit values from zero; reordering changes their numbers.
    /// </summary>
    public enum DatabaseType
    {
        Firebird,
        SQL
    }

    public enum HierarchyType
    {
        Site,
        Department
    }

    public enum ObjectType
    {
        User,
        Group
    }
}
