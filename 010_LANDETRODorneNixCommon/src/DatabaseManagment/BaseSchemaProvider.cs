using System;
using System.Reflection;
using System.Linq;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using LANDETRO.DorneNix.Common.DatabaseManagment.SchemaDefinition;
using LANDETRO.DorneNix.Utilities.Extensions;

namespace LANDETRO.DorneNix.Common.DatabaseManagment
{
    /// <summary>
    /// Base for providers that check a live database against the bundled schema definition and
    /// upgrade it. Subclasses supply the connection and the provider-specific catalog and version
    /// queries.
    /// </summary>
    internal abstract class BaseSchemaProvider : ISchemaProvider
    {
        #region Constants 
        
        /// <summary>
        /// Looked up as an embedded resource under this class's namespace plus ".Schemas.", so
        /// renaming the namespace or moving the file breaks schema loading.
        /// </summary>
        private const string SchemasUpgradeFilename = "Archiving.Schema.xml";
        
        #endregion Constants 

        #region Constructors

        /// <summary>
        /// The id selects which database entry of the bundled schema this provider checks. The
        /// version table name is not null-checked here and is spliced into version queries
        /// verbatim.
        /// </summary>
        public BaseSchemaProvider(string id, string versionTableName, IConnectionString connectionString, ILogger logger)
        {
            // validate parameters
            if (connectionString == null || id == null || logger == null)
            {
                // Any of the three required arguments being null gives the same parameterless
                // ArgumentException.
                throw new ArgumentException();
            }

            _id = id;
            _versionTableName = versionTableName;
            ConnectionDetails = connectionString;
            Logger = logger;
            ClassName = this.GetType().Name;
        }

        #endregion Constructors

        #region Properties

        protected ILogger Logger { get; private set; }
        protected string ClassName { get; private set; }

        #endregion Properties
        
        #region ISchemaProvider Members

        /// <summary>
        /// Returns true when the schema already verifies or every pending upgrade plus the version
        /// update committed. It returns false when the schema definition has no entry for this
        /// provider, or when connecting or any step failed. Loading the bundled schema throws
        /// rather than returning null, so the null check below is a guard only.
        /// </summary>
        public bool UpgradeSchema(IUpgradeNotification notifier)
        {
            // get the datastore which will indicate the schema version
            Database db = GetSchema;

            // if no schema was found, trying to upgrade is  an error
            if (db == null)
            {
                // Not reachable through GetSchema, which throws instead of returning null.
                return false;
            }

            // get the current version of the datastore
            int version = 0;

            // get the schema version reported by the datastore
            // if the schema is not correct, the version will be -1
            // and this will be upgraded
            // if a connection could not be made, this is an error
            if (VerifySchema(ref version))
            {
                Logger.InfoFormat("{0}::UpgradeSchema: Schema Matches current version, upgrade not needed", ClassName);

                // return true if the schema is already upgraded
                return true;
            }

            // get all updates available
            IList<Upgrade> upgrades = new List<Upgrade>(db.Upgrades);


            // initialize the notifier with the starting schema version
            notifier.OriginalSchemaVersion = version;
            // This assumes upgrades are numbered 1..N with one upgrade per version. For example, 5
            // upgrades from version 2 give 3 needed.
            notifier.TotalNumberOfUpgradesNeeded = upgrades.Count - version;

            // opening the connection and conducting the upgrade are compartmentalized
            // to separate the error cases
            bool success = true;
            // Two try blocks keep a failed connection apart from a failed upgrade, so rollback is
            // only attempted once a transaction exists.
            try
            {
                using (IDbConnection conn = ProviderGetConnection())
                {
                    conn.Open();
                    using (IDbTransaction transaction= conn.BeginTransaction())
                    {
                        try
                        {
                            // Upgrades run in the order they appear in the definition. An upgrade
                            // whose version is not above the running version is skipped, so
                            // out-of-order entries can be silently skipped.
                            foreach (Upgrade schemaUpgrade in upgrades)
                            {
                                // if the database version is less than the upgrade version
                                // then apply the upgrade thus bringing it up to the next
                                // state
                                if (version < schemaUpgrade.Version)
                                {
                                    Logger.InfoFormat("{0}::UpgradeSchema: Upgrading Schema >> [current version: {1}]", ClassName, version);
                                    // The running version becomes the applied upgrade's version,
                                    // so later upgrades are compared against it.
                                    version = ConductUpgrade(schemaUpgrade, notifier, conn, transaction);
                                    notifier.UpgradingToSchemaVersion = version;
                                    Logger.InfoFormat("{0}::UpgradeSchema: Upgrading Schema >> successfully upgraded schema to version: {1}", ClassName, version);
                                }
                                else
                                {
                                    Logger.InfoFormat("{0}::UpgradeSchema: current schema version >= version: {1}", ClassName, schemaUpgrade.Version);
                                }
                            }

                            // attempt to update the database number
                            // if this fails, this is rethrown
                            UpdateDatabaseVersionNumber(conn, transaction, db.Version);

                            // commit changes
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            Logger.Error(String.Format("{0}::UpgradeSchema: failed to upgrade schema, rolling back changes.", ClassName), e);
                            // Rolls back every upgrade in this run, including a cancellation
                            // thrown from ConductUpgrade, so the database never stays partly
                            // upgraded by this method.
                            transaction.Rollback();

                            // mark the success flag as false
                            success = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("{0}::UpgradeSchema: failed to connect with database", ClassName), e);

                // mark the success flag as false
                success = false;
            }

            // double check to make sure that the schema is really valid
            version = 0;
            // Re-verification only logs the outcome. The return value still reflects the upgrade
            // attempt alone.
            if (!VerifySchema(ref version))
            {
                Logger.Error("{0}::UpgradeSchema: schema is STILL invalid (BIG PROBLEM).", ClassName);
            }
            else
            {
                Logger.Info("{0}::UpgradeSchema: schema is valid.", ClassName);
            }

            return success;
        }

        /// <summary>
        /// Loads the schema, so a missing resource or id still throws, but always returns false and
        /// creates nothing.
        /// </summary>
        public bool CreateSchema()
        {
            // load the datastore schema
            Database tmpDB = GetSchema;

            bool success = false;

            return success;
        }

        /// <summary>
        /// Returns true only if a connection opened and every defined table, field and stored
        /// procedure matches. Extra objects in the database are ignored. On success version is the
        /// definition's version. On mismatch it is the database's stored version, or 0 if that
        /// cannot be read. A connection failure returns false and leaves version unchanged.
        /// </summary>
        public bool VerifySchema(ref int version)
        {
            // get the datastore which will indicate the schema version
            Database db = GetSchema;

            // start on the premise that the schema is invalid
            // until a connection has been made
            bool success = false;

            // performs a check to determine whether the schema has been
            // created or not
            try
            {
                Logger.Info("{0}::VerifySchema: Datastore URI: [{1}]", ClassName, ConnectionDetails.URI);

                // open the database connection
                using (IDbConnection conn = ProviderGetConnection())
                {
                    conn.Open();

                    // reset the success flag
                    success = true;


                    // validate tables and fields
                    if (success && !ProviderValidateTables(conn, db.Tables))
                    {
                        success = false;
                    }

                    // validate stored procedures
                    if (success && !ProviderValidateStoredProcedures(conn, db.StoredProcedures))
                    {
                        success = false;
                    }

                    // if the schema was validated then update the schema version
                    // number to the already updated schema schema version number
                    if (success)
                    {
                        // A matching schema is taken to be the current version without reading the
                        // version table.
                        version = GetSchemaVersion();
                    }
                    else // if the schema is incorrect, then get the schema version reported by the server (or 0 if it is not created)
                    {
                        try
                        {
                            // Any failure reading the version table, such as the table not
                            // existing yet, is treated as version 0 so all upgrades apply.
                            version = GetDatabaseVersionNumber(conn);
                        }
                        catch
                        {
                            version = 0;
                        }
                    }
                }


                Logger.InfoFormat("{0}::VerifySchema << {1} ", ClassName, success ? "Success" : "Failed");
            }
            catch (Exception e)
            {
                Logger.Error(String.Format("{0}::VerifySchema: failed, exception: ", ClassName), e);

                // mark the success flag as false
                success = false;
            }

            return success;
        }

        public int GetSchemaVersion()
        {
            Database db = GetSchema;
            return db.Version;
        }

        public IConnectionString ConnectionDetails { get; private set; }

        #endregion ISchemaProvider Members

        #region Abstract Methods 

        protected abstract IDbConnection ProviderGetConnection();

        protected abstract string GetAllTablesQuery();
        protected abstract string GetAllStoredProceduresQuery();
        protected abstract string GetVersionNumberQuery(string tableName);
        protected abstract string UpdateVersionNumberQuery(string tableName, int versionNumber);

        #endregion Abstract Methods 

        #region Implementation

        /// <summary>
        /// Conducts an upgrade based upon a schema upgrade object. The upgrade is conducted
        /// inside a begin-end transaction block such that if the upgrade fails the upgrade
        /// will rollback on the connection. If the upgrade is successful the transaction
        /// will be ready for commit.
        /// </summary>
        /// <param name="upgradeSchema">the upgrade schema to conduct. this contains a list of 
        /// steps that need to be executed</param>
        /// <param name="notify">receives the progress of the upgrade</param>
        /// <param name="connection">an opened and valid connection for the datastore</param>
        /// <param name="transaction">the transaction of the connection</param>
        /// <returns>the new version number of the schema</returns>
        private int ConductUpgrade(Upgrade upgradeSchema, IUpgradeNotification notify, IDbConnection connection, IDbTransaction transaction)
        {
            // get all steps to execute 
            Step[] steps = upgradeSchema.Steps;

            // update notifier
            notify.TotalSteps = steps.Length;

            Logger.InfoFormat("{0}::ConductUpgrade: >>> upgrading to version [{1}] [total steps: {2}]", ClassName, upgradeSchema.Version, steps.Length);

            foreach (Step step in steps)
            {
                // check if cancel is needed
                if (notify.UpgradeCancelled)
                {
                    // The exception is caught in UpgradeSchema, which rolls back the whole
                    // transaction, including upgrades already finished in this run.
                    throw new Exception("canceled");
                }

                notify.CurrentStep = step.Number;

                Logger.InfoFormat("Executing Step {0} - {1}", step.Number, step.Description);

                string stepSql = step.SQL.Data;
                using (IDbCommand cmd = ProviderGetCommand(stepSql, connection, CommandType.Text))
                {
                    // 0 specifies an infinite time out.
                    // this is needed if some messages need to be updated in the DB
                    // these update statements may take longer then the default
                    // command time-out
                    cmd.CommandTimeout = 0; 

                    // set the transaction
                    cmd.Transaction = transaction;
                    // Each step is one statement. Its SQL is sent as plain text without
                    // parameters.
                    cmd.ExecuteNonQuery();
                }

                Logger.InfoFormat("Step Completed. [{0}]", step.Number);
            }

            Logger.InfoFormat("{0}::ConductUpgrade: <<< Upgrade to version [{1}] complete.", ClassName, upgradeSchema.Version);
            // The version comes from the definition, not from the database.
            return upgradeSchema.Version;
        }

        /// <summary>
        /// Loaded once per instance and cached, so changes to the embedded resource are not seen
        /// until a new provider is made. Not synchronized, so concurrent first calls may each
        /// deserialize.
        /// </summary>
        private Database GetSchema
        {
            get
            {
                if (_cachedSchema != null)
                {
                    return _cachedSchema;
                }
                    
                // wrap the entire creation process out...
                Schema schema = null;
                Database database = null;

                try
                {
                    Type t = (typeof(BaseSchemaProvider));

                    String upgradePath = String.Format("{0}.Schemas.{1}", t.Namespace, SchemasUpgradeFilename);
                    using (Stream stmStreamReader = Assembly.GetExecutingAssembly().GetManifestResourceStream(upgradePath))
                    {
                        if (stmStreamReader == null)
                        {
                            throw new FileNotFoundException("Schema file not found", upgradePath);
                        }

                        XmlSerializer serializer = new XmlSerializer(typeof(Schema));
                        schema = (Schema)serializer.Deserialize(stmStreamReader);
                        
                        if (schema == null)
                        {
                            throw new Exception("datastore schema is NULL");
                        }
                    }
                }
                catch (FileNotFoundException fnfe)
                {
                    // Rethrowing with "throw ex" resets the stack trace to this getter.
                    throw fnfe;
                }
                catch (XmlException xe)
                {
                    throw xe;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                // get the database that corresponds to this provider type
                foreach (Database db in schema.Databases)
                {
                    // The id match is exact and case-sensitive. The first database with a matching
                    // id wins.
                    if (db.Id == _id)
                    {
                        database = db;
                        break;
                    }
                }

                if (database == null)
                {
                    // Thrown when the bundled schema has no database with this provider's id.
                    throw new Exception("database schema is still NULL");
                }

                _cachedSchema = database;
                return database;
            }
        }

        /// <summary>
        /// Table and field names are matched case-insensitively. The check stops at the first
        /// missing or differing item, and field equality is decided by Field.Equals.
        /// </summary>
        private bool ProviderValidateTables(IDbConnection connection, Table[] tables)
        {
            Table dbTable;
            Table[] dbTables = GetDatabaseTables(connection);

            foreach (var tmpDefinedTable in tables)
            {
                // Catalog names are trimmed when read, which matters for padded catalog columns.
                dbTable = dbTables.Where(x => string.Equals(x.Name, tmpDefinedTable.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                if (dbTable == null)
                {
                    Logger.ErrorFormat("{0}::ProviderValidateTables: table could not be found [{1}]", ClassName, tmpDefinedTable.Name);
                    return false;
                }
                else
                {
                    foreach (var tmpDefinedField in tmpDefinedTable.Fields)
                    {
                        Field dbField = dbTable.Fields.Where(x => string.Equals(x.Name, tmpDefinedField.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (dbField == null)
                        {
                            Logger.InfoFormat("{0}::ProviderValidateTables: field [{1}] in table [{2}] could not be found in the database", ClassName, tmpDefinedField.Name, dbTable.Name);
                            return false;
                        }
                        else
                        {
                            if (!tmpDefinedField.Equals(dbField))
                            {
                                Logger.InfoFormat("{0}::ProviderValidateTables: field [{1}] in table [{2}] does NOT match the database table field", ClassName, tmpDefinedField.Name, dbTable.Name);
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        private bool ProviderValidateStoredProcedures(IDbConnection connection, StoredProcedure[] storedProcedures)
        {
            StoredProcedure dbStoredProcedure;
            StoredProcedure[] dbStoredProcedures = GetDatabaseStoredProcedures(connection);

            foreach (var tmpDefinedStoredProcedure in storedProcedures)
            {
                dbStoredProcedure = dbStoredProcedures.Where(x => string.Equals(x.Name, tmpDefinedStoredProcedure.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (dbStoredProcedure != null)
                {
                    // in order to better compare the string definitions, we must take out all line feeds and carriage returns
                    dbStoredProcedure.SQL.Value = MakeStoredProcedureStringComparable(dbStoredProcedure.SQL.Value);
                    // This overwrites the cached definition's SQL in place. Repeat calls are
                    // harmless because stripping newlines and trimming are idempotent.
                    tmpDefinedStoredProcedure.SQL.Value = MakeStoredProcedureStringComparable(tmpDefinedStoredProcedure.SQL.Value);


                    // Only CRLF and LF are removed, so a lone CR or differing indentation still
                    // counts as a mismatch.
                    if (!tmpDefinedStoredProcedure.Equals(dbStoredProcedure))
                    {
                        Logger.InfoFormat("{0}::ProviderValidateStoredProcedures: stored procedure [{1}] does NOT match the database stored procedure", ClassName, tmpDefinedStoredProcedure.Name);
                        return false;
                    }
                }
                else
                {
                    Logger.InfoFormat("{0}::ProviderValidateStoredProcedures: stored procedure [{1}] could not be found in the database", ClassName, tmpDefinedStoredProcedure.Name);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Expects one row per column with TABLE_NAME, FIELD_NAME, FIELD_TYPE, FIELD_LENGTH and
        /// ALLOW_NULL.
        /// </summary>
        private Table[] GetDatabaseTables(IDbConnection connection)
        {
            IList<Table> tables = new List<Table>();
            IList<Field> fields = new List<Field>();
            IDictionary<string, IList<Field>> mapTableToFields = new Dictionary<string, IList<Field>>();

            string cmdText = GetAllTablesQuery();

            // get all table names, and stored table information
            using (IDbCommand cmd = ProviderGetCommand(cmdText, connection, CommandType.Text))
            {
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Field tmpField = new Field();

                        string tableName = reader.GetDBValue<object>("TABLE_NAME").ToString().Trim();

                        if (!mapTableToFields.ContainsKey(tableName))
                        {
                            // Rows for one table need not be contiguous. Each table keeps its own
                            // list, and "fields" is switched to that table's list on every row.
                            fields = new List<Field>();
                            mapTableToFields.Add(tableName, fields);
                        }
                        else
                        {
                            fields = mapTableToFields[tableName];
                        }

                        tmpField.Name = reader.GetDBValue<object>("FIELD_NAME").ToString().Trim();
                        tmpField.Type = reader.GetDBValue<object>("FIELD_TYPE").ToString().Trim();

                        object lengthobj = reader.GetDBValue<object>("FIELD_LENGTH");
                        if (lengthobj != null)
                        {
                            // A non-null length is appended to the type. For example, VARCHAR with
                            // length 50 becomes "VARCHAR(50)", so definitions must spell types the
                            // same way.
                            tmpField.Type = tmpField.Type + "(" + lengthobj.ToString().Trim() + ")";
                        }

                        // Any value other than "1" means not nullable.
                        tmpField.AllowNulls = (reader.GetDBValue<object>("ALLOW_NULL").ToString() == "1");

                        fields.Add(tmpField);
                    }
                }
            }

            // build tables
            foreach (string tableName in mapTableToFields.Keys)
            {
                Table tmpTable = new Table(tableName);
                tmpTable.Fields = mapTableToFields[tableName].ToArray<Field>();
                tables.Add(tmpTable);
            }

            return tables.ToArray<Table>();
        }

        private StoredProcedure[] GetDatabaseStoredProcedures(IDbConnection connection)
        {
            IList<StoredProcedure> procedures = new List<StoredProcedure>();

            string cmdText = GetAllStoredProceduresQuery();

            // get all stored procedure names and definitions
            using (IDbCommand cmd = ProviderGetCommand(cmdText, connection, CommandType.Text))
            {
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        StoredProcedure tmpProc = new StoredProcedure();
                        XmlDocument document = new XmlDocument();

                        tmpProc.Name = reader.GetDBValue<object>("PROC_NAME").ToString().Trim();
                        // A CDATA section from a throwaway document is used because the
                        // definition's SQL property is an XmlCDataSection.
                        tmpProc.SQL = document.CreateCDataSection(reader.GetDBValue<object>("PROC_DEFINITION").ToString().Trim());

                        procedures.Add(tmpProc);
                    }
                }
            }

            return procedures.ToArray<StoredProcedure>();
        }

        private int GetDatabaseVersionNumber(IDbConnection connection)
        {
            int version = 0;

            string cmdText = GetVersionNumberQuery(_versionTableName);

            // get the schema version stored in the database
            using (IDbCommand cmd = ProviderGetCommand(cmdText, connection, CommandType.Text))
            {
                object obj = cmd.ExecuteScalar();
                // A null or non-numeric scalar yields version 0.
                if (obj != null && !Int32.TryParse(obj.ToString(), out version))
                {
                    version = 0;
                }
            }

            return version;
        }

        /// <summary>
        /// Runs inside the upgrade transaction, so it commits or rolls back together with the
        /// steps.
        /// </summary>
        private void UpdateDatabaseVersionNumber(IDbConnection connection, IDbTransaction transaction, int versionNumber)
        {
            string cmdText = UpdateVersionNumberQuery(_versionTableName, versionNumber);
            using (IDbCommand cmd = ProviderGetCommand(cmdText, connection, CommandType.Text))
            {
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();
            }
        }

        private string MakeStoredProcedureStringComparable(string sql)
        {
            sql = sql.Replace("\r\n", string.Empty);
            sql = sql.Replace("\n", string.Empty);
            sql = sql.Trim();
            return sql;
        }

        /// <summary>
        /// The command is not given a transaction. Callers that write must set it themselves.
        /// </summary>
        private IDbCommand ProviderGetCommand(string cmdText, IDbConnection connection, CommandType cmdType)
        {
            if (cmdText == null)
            {
                throw new System.ArgumentNullException("cmdText");
            }
            if (connection == null)
            {
                throw new System.ArgumentNullException("connection");
            }

            try
            {
                IDbCommand cmd = connection.CreateCommand();
                cmd.CommandType = cmdType;
                cmd.CommandText = cmdText;
                return cmd;
            }
            catch (Exception)
            {
                Logger.Error("{0}::ProviderGetCommand: failed to create command.", ClassName);
                throw;
            }
        }
        #endregion Implementation

        #region Variables
        private string _id;
        private Database _cachedSchema;
        private string _versionTableName;
        #endregion Variables
    }
}
