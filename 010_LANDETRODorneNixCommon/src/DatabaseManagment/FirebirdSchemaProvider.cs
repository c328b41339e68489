using System;
using System.Data;
using System.Xml.Serialization;

using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.DorneNix.Common.DatabaseManagment.SchemaDefinition;
using LANDETRO.DorneNix.Utilities.Extensions;

namespace LANDETRO.DorneNix.Common.DatabaseManagment
{
    /// <summary>
    /// Reads tables, columns and procedures from the Firebird system tables.
    /// </summary>
    internal class FirebirdSchemaProvider : BaseSchemaProvider
    {
        #region Constructors

        public FirebirdSchemaProvider(string id, string versionTableName, IConnectionString connectionString, ILogger logger)
            : base(id, versionTableName, connectionString, logger)
        {
        }

        #endregion Constructors

        #region API Methods 

        protected override IDbConnection ProviderGetConnection()
        {
            try
            {
                // The connection is only constructed here. Callers open and dispose it.
                return new FbConnection(ConnectionDetails.ConnectionString);
            }
            catch (Exception)
            {
                Logger.Error("{0}::ProviderGetConnection: failed to create connection.", ClassName);
                throw;
            }
        }

        /// <summary>
        /// Returns one row per column of user tables. Views and system relations are excluded.
        /// </summary>
        protected override string GetAllTablesQuery()
        {
            //
            // tables
            // rf.rdb$relation_name as TABLE_NAME
            // rf.rdb$field_name as FIELD_NAME
            string cmdText = @"SELECT
	                         rf.rdb$relation_name as TABLE_NAME
	                        ,rf.rdb$field_name as FIELD_NAME
	                        ,CASE f.RDB$FIELD_TYPE
		                        WHEN 261 THEN 'BLOB'
		                        WHEN 14 THEN 'CHAR'
		                        WHEN 40 THEN 'CSTRING'
		                        WHEN 11 THEN 'D_FLOAT'
		                        WHEN 27 THEN 'DOUBLE'
		                        WHEN 10 THEN 'FLOAT'
		                        WHEN 16 THEN 'BIGINT'
		                        WHEN 8 THEN 'INTEGER'
		                        WHEN 9 THEN 'QUAD'
		                        WHEN 7 THEN 'SMALLINT'
		                        WHEN 12 THEN 'DATE'
		                        WHEN 13 THEN 'TIME'
		                        WHEN 35 THEN 'TIMESTAMP'
		                        WHEN 37 THEN 'VARCHAR'
		                        ELSE 'UNKNOWN'
	                         END AS field_type
	                        ,f.RDB$CHARACTER_LENGTH as field_length
                            ,CASE rf.RDB$NULL_FLAG
                                WHEN '1' THEN 0
                                ELSE 1
                             END as allow_null	
                        FROM
	                        rdb$relation_fields rf INNER JOIN rdb$relations r ON
	                        rf.rdb$relation_name = r.rdb$relation_name
	
	                        INNER JOIN RDB$FIELDS f ON
	                        rf.RDB$FIELD_SOURCE = f.RDB$FIELD_NAME
                        WHERE
	                        r.rdb$view_blr is null and
	                        (r.rdb$system_flag is null or r.rdb$system_flag = 0)";

            return cmdText;
        }

        /// <summary>
        /// Procedure source is compared to the definition's SQL after newlines are stripped and the
        /// text is trimmed.
        /// </summary>
        protected override string GetAllStoredProceduresQuery()
        {
            // procs
            // RDB$PROCEDURE_NAME as PROC_NAME
            // RDB$PROCEDURE_SOURCE as PROC_DEFINITION
            string cmdText = @"SELECT
                                 RDB$PROCEDURE_NAME as PROC_NAME
	                            ,RDB$PROCEDURE_SOURCE as PROC_DEFINITION
                            FROM
	                            rdb$procedures
                            WHERE
	                            rdb$system_flag IS NULL OR rdb$system_flag = 0";

            return cmdText;
        }

        protected override string GetVersionNumberQuery(string versionTableName)
        {
            // The table name is formatted directly into the SQL, so it must come from
            // configuration and be a valid identifier. A table with several rows gives the first
            // value returned.
            string qryText = string.Format("SELECT db_version FROM {0}", versionTableName);
            return qryText;
        }

        protected override string UpdateVersionNumberQuery(string versionTableName, int versionNumber)
        {
            // The update has no WHERE clause, so every row of the version table is set.
            string qryText = string.Format("UPDATE {0} SET db_version={1}", versionTableName, versionNumber);
            return qryText;
        }

        #endregion API Methods 

    }
}
