using LANDETRO.DorneNix.Common.ConnectionStrings;

namespace LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces
{
    /// <summary>
    /// Class for providing database schema functionalities like upgrading, verifying and creating database schema.
    /// </summary>
    public interface ISchemaProvider
    {
        /// <summary>
        /// Get the connection string details associated with this connection.
        /// </summary>
        IConnectionString ConnectionDetails { get; }

        /// <summary>
        /// Create the database schema.
        /// </summary>
        /// <returns>True if operation successful.</returns>
        /// <exception cref="System.Data.SqlClient.SqlException">This is thrown if a problem occurs when connecting to SQL Server.</exception>
        /// <exception cref="System.Data.OleDb.OleDbException">This is thrown if an exception occurs when connecting to Microsoft Jet.</exception>
        /// <exception cref="FirebirdSql.Data.FirebirdClient.FbException">This is thrown if an exception occurs when connecting to Firebird.</exception>
        bool CreateSchema();

        /// <summary>
        /// Upgrade the database schema.
        /// </summary>
        /// <remarks>
        /// It maybe required to re-implement this method if a provider needs some really custom upgrade functionality.
        /// </remarks>
        /// <param name="notfication"></param>
        /// <returns>True if upgrade is successful or false if it cannot upgrade speficied.</returns>
        /// <exception cref="System.Data.SqlClient.SqlException">This is thrown if a problem occurs when connecting to SQL Server.</exception>
        /// <exception cref="System.Data.OleDb.OleDbException">This is thrown if an exception occurs when connecting to Microsoft Jet.</exception>
        /// <exception cref="FirebirdSql.Data.FirebirdClient.FbException">This is thrown if an exception occurs when connecting to Firebird.</exception>
        /// <exception cref="LANDETRO.DorneNix.Library.DatabaseManagment.DataAccessLayerManagerBase.TransientDataErrorException">
        /// This will need to be handled.  It will be thrown if a transient data error is detected.
        /// </exception>
        /// <exception cref="LANDETRO.DorneNix.Common.DatabaseManagment.DatabaseUpgradeNotSupported">
        /// Upgrade not supported for database version specified
        /// </exception>
        bool UpgradeSchema(IUpgradeNotification notfication);

        /// <summary>
        /// Verify the database schema.
        /// </summary>
        /// <param name="version">Return the version if a database is found if no version will return -1.</param>
        /// <returns>True if schema is correct otherwise false if no schema found.</returns>
        /// <exception cref="System.Data.SqlClient.SqlException">This is thrown if a problem occurs when connecting to SQL Server.</exception>
        /// <exception cref="System.Data.OleDb.OleDbException">This is thrown if an exception occurs when connecting to Microsoft Jet.</exception>
        /// <exception cref="FirebirdSql.Data.FirebirdClient.FbException">This is thrown if an exception occurs when connecting to Firebird.</exception>
        /// <exception cref="LANDETRO.DorneNix.Common.DatabaseManagment.DatabaseSchemaToNew">This is thrown if the database version is newer than this version of DorneNix software.</exception>
        bool VerifySchema(ref int version);

        /// <summary>
        /// Returns the current version of the schema in database.
        /// </summary>
        /// <returns>Current database schema version or -1 if none for database.</returns>
        int GetSchemaVersion();

    }
}
