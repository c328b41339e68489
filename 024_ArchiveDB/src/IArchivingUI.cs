using System.Runtime.InteropServices;

/// <summary>
/// COM contract for the setup screens; the interface GUID and member order must stay fixed for
/// existing callers.
/// </summary>
[GuidAttribute("2FD5C81E-122A-4bba-8E1E-F0A1E3AA474D")]
public interface IArchivingUI
{

    bool TestDatabase(int databaseType, string databaseFullPath, string dbuser, string dbpass, string dbserver);

    bool CreateDatabase(int databaseType, string databaseFullPath, string dbuser, string dbpass, string dbserver);

    /// <summary>
    /// False means an unreachable store, a version mismatch or a failed validation.
    /// </summary>
    bool CheckSchema();


    string GetLastError();
}
