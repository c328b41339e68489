namespace LANDETRO.DorneNix.Common.ConnectionStrings
{
    /// <summary>
    /// Locked and NextWarningSize are persisted by DorneNixConfiguration as Archive_Locked and
    /// Archive_NextWarning.
    /// </summary>
    public interface IConnectionString
    {
        EnumDataStoreType DataStoreType { get; }

        string ConnectionString { get; }

        string URI { get; set; }

        string Password { get; set; }

        string Database { get; set; }

        string UserName { get; set; }

        bool Parse(string connectionstring);

        bool Locked { get; set; }

        int NextWarningSize { get; set; }
    }
}
