namespace LANDETRO.DorneNix.Common
{
    /// <summary>
    /// Numeric values are stored in the configuration rules as Archive_DataStoreType, so they must
    /// not change.
    /// </summary>
    public enum EnumDataStoreType
    {
        Null = -2,
        Invalid = -1,
        MSAccess = 0,
        FireBird = 1,
        MSSQL = 2,
        MArc = 3,
        XML = 4,
    }
}
