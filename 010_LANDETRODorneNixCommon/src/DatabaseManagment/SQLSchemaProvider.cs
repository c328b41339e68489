using System;
using LANDETRO.Common.Logging;
using System.Data;
using System.Data.SqlClient;
using LANDETRO.DorneNix.Common.ConnectionStrings;

namespace LANDETRO.DorneNix.Common.DatabaseManagment
{
    /// <summary>
    /// SQL Server implementation of the schema queries used by BaseSchemaProvider.
    /// </summary>
    internal class SQLSchemaProvider : BaseSchemaProvider
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SQLSchemaProvider"/> class.
        /// </summary>
        /// <param name="conn">The conn.</param>
        public SQLSchemaProvider(string id, string versionTableName, IConnectionString connectionString, ILogger logger)
            :
            base(id, versionTableName, connectionString, logger)
        {

        }
        #endregion
        #region Strategy
        /// <summary>
        /// Provider gets the connection.
        /// </summary>
        /// <returns></returns>
        protected override IDbConnection ProviderGetConnection()
        {
            try
            {
                // Only creates the connection. Opening it is left to the caller.
                return new SqlConnection(ConnectionDetails.ConnectionString);
            }
            catch (Exception)
            {
                Logger.Error("{0}::ProviderGetConnection: failed to create SqlConnection.", ClassName);
                throw;
            }
        }

        /// <summary>
        /// Gets the DB all tables query.
        /// </summary>
        protected override string GetAllTablesQuery()
        {
            // Lengths come back as text: "MAX" for nvarchar(max), null for image and ntext,
            // otherwise the number. Columns of every table and view the login can see are
            // returned.
            string sqlCmdStr = @"SELECT
                                 TABLE_NAME
	                            ,COLUMN_NAME as FIELD_NAME
	                            ,DATA_TYPE as FIELD_TYPE
	                            ,CASE
                                    WHEN DATA_TYPE='image' THEN null
		                            WHEN DATA_TYPE='nvarchar' AND CHARACTER_MAXIMUM_LENGTH=-1 THEN 'MAX'
									WHEN DATA_TYPE='ntext' THEN null
		                            ELSE CAST(CHARACTER_MAXIMUM_LENGTH as nvarchar(50))
	                             END as FIELD_LENGTH
	                            ,CASE IS_NULLABLE 
		                            WHEN 'NO' THEN 0
		                            ELSE 1
	                             END as ALLOW_NULL
                            FROM
	                            INFORMATION_SCHEMA.COLUMNS";

            return sqlCmdStr;
        }

        /// <summary>
        /// Gets the DB stored proceduers query.
        /// </summary>
        protected override string GetAllStoredProceduresQuery()
        {
            // Excludes system-shipped procedures. Matching is by name only, so same-named routines
            // in different schemas can produce extra rows.
            string sqlCmdStr = @"SELECT
                                 sysProc.name as PROC_NAME
	                            ,OBJECT_DEFINITION(sysProc.object_id) as PROC_DEFINITION
                            FROM
	                            sys.procedures sysProc INNER JOIN INFORMATION_SCHEMA.ROUTINES routines ON
	                            sysProc.name = routines.ROUTINE_NAME
                            WHERE
	                            sysProc.is_ms_shipped = 0";

            return sqlCmdStr;
        }

        /// <summary>
        /// The table name goes into the SQL text as is, so it must come from code and never from
        /// user input.
        /// </summary>
        protected override string GetVersionNumberQuery(string versionTableName)
        {
            string sqlCmdStr = string.Format("SELECT db_version FROM {0}", versionTableName);
            return sqlCmdStr;
        }

        /// <summary>
        /// Has no WHERE clause, so it updates every row of the version table.
        /// </summary>
        protected override string UpdateVersionNumberQuery(string versionTableName, int versionNumber)
        {
            string sqlCmdStr = string.Format("UPDATE {0} SET db_version={1}", versionTableName, versionNumber);
            return sqlCmdStr;
        }

        #endregion
    }
}
