using System;
using System.Data;
using System.IO;
using System.Reflection;

using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;

using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Other;
using LANDETRO.DorneNix.Common;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections
{
    /// <summary>
    /// Archive store kept in a Firebird database; the file path given to the constructor is used
    /// only to report the database size.
    /// </summary>
    sealed internal class FirebirdArchiveConnection : BaseArchiveConnection
    {
        private string _path;
    
        public FirebirdArchiveConnection(string connectionString, string path) : base(connectionString)
        {
            _path = path;
            // Must run after _path is set; the base constructor receives only the connection
            // string.
            InitConnection(connectionString);
        }
        public override EnumDataStoreType GetUnderlyingStorageType { get { return EnumDataStoreType.FireBird; } }
        protected override void InitConnection(string connectionString)
        {
            try
            {
                Connection = new FbConnection(connectionString);
                // Credentials are read back from the parsed connection string, so they hold
                // whatever the builder resolved, including its defaults.
                FbConnectionStringBuilder sb = new FbConnectionStringBuilder(Connection.ConnectionString);
                DataSource = sb.DataSource;
                Username = sb.UserID;
                Password = sb.Password;
                
                base.InitConnection(connectionString);
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("FirebirdArchiveConnection::InitConnection: failed to create connection [{0}]", ex.Message.ToString());
                // Rethrowing with "throw ex" resets the stack trace to this method; the message is
                // logged just before.
                throw ex;
            }
        }

        protected override string GetFaxAttachmentQuery(string tableName, string ID)
        {
            // The ID is quoted as text, so FAX_ID is compared as a string; it is placed into the
            // SQL text as given.
            return string.Format("SELECT * FROM {0} WHERE FAX_ID = '{1}' ORDER BY FILE_NAME;", tableName, ID);
        }

        protected override string GetFaxINQuery(long pagingSize, string ID)
        {
            // Keyset paging: each call returns at most pagingSize rows with ID greater than the
            // last one seen. Pass the last ID of one page to get the next; an empty result means
            // the table is done. IDs are compared as quoted values.
            return string.Format("SELECT FIRST {0} * FROM FM_FAXIN WHERE ID > '{1}' ORDER BY ID ASC;", pagingSize, ID);
        }

        protected override string GetFaxOutQuery(long pagingSize, string ID)
        {
            return string.Format("SELECT FIRST {0} * FROM FM_FAXOUT WHERE ID > '{1}' ORDER BY ID ASC;", pagingSize, ID);
        }

        protected override string GetSMSInQuery(long pagingSize, string ID)
        {
            return string.Format("SELECT FIRST {0} * FROM FM_SMSIN WHERE ID > '{1}' ORDER BY ID ASC;", pagingSize, ID);
        }

        protected override string GetSMSOutQuery(long pagingSize, string ID)
        {
            return string.Format("SELECT FIRST {0} * FROM FM_SMSOUT WHERE ID > '{1}' ORDER BY ID ASC;", pagingSize, ID);
        }

        public override bool ValidateSchema()
        {
            bool bRes = false;
            bRes = ExecuteScript(EnumScriptExecutionType.Verify, 0);
            return bRes;
        }

        public override bool CreateTables()
        {
            bool bRes = false;
            
            bRes = ExecuteScript(EnumScriptExecutionType.Create, 0);

            return bRes;
        }

        /// <summary>
        /// currentVersion is not read. Any script type other than Verify or Create
        /// returns false without touching the database.
        /// </summary>
        protected bool ExecuteScript(EnumScriptExecutionType scripttype, int currentVersion)
        {
            bool bRet=true;
            String script ="";
            Stream s = null;

            string[] ss = Assembly.GetExecutingAssembly().GetManifestResourceNames();            

            if (scripttype == EnumScriptExecutionType.Verify)
            {
                // Resource names must match the embedded script names exactly; an unknown name
                // yields a null stream and StreamReader then throws.
                s = Assembly.GetExecutingAssembly().GetManifestResourceStream("LANDETRO.DorneNix.Archiving.DataLayer.Scripts.FB_archiving_check.sql");
            }
            else if (scripttype == EnumScriptExecutionType.Create)
            {
                s = Assembly.GetExecutingAssembly().GetManifestResourceStream("LANDETRO.DorneNix.Archiving.DataLayer.Scripts.FB_archiving_create.sql");
            }
            else
            {
                return false;
            }          

            StreamReader sr = new StreamReader(s);
            script = sr.ReadToEnd();

            FbScript sc = new FbScript(script);
            sc.Parse();

            try
            {
                FbBatchExecution fbe = new FbBatchExecution((FbConnection)Connection);
                fbe.AppendSqlStatements(sc);
                // Runs every parsed statement against the open connection; the first failure
                // propagates to the caller.
                fbe.Execute(true);

                bRet = true;
            }
            catch (Exception)
            {                
                throw;
            }
            return bRet;
        }

        /// <summary>
        /// Creates the database file with a 16 KB page size and forced writes, overwriting any existing
        /// file, then runs the creation script on it.
        /// </summary>
        public static bool CreateDatabase(string ConnectionString)
        {
            bool b = true;

            // create the database
            FbConnection.CreateDatabase(ConnectionString, 16384, true, true);
            // create the tables
            try
            {
                FirebirdArchiveConnection dbc = null;
                // The empty path means GetDBSize on this instance always returns -1.
                dbc = new FirebirdArchiveConnection(ConnectionString, "");
                b = dbc.CreateTables();
            }
            catch (Exception)
            {                
                throw;
            }

            return b;
        }

        protected override bool Execute(IDbCommand command)
        {
            command.ExecuteNonQuery();
            return true;
        }

        protected override string GetParameterPrefix()
        {
            return String.Empty;
        }
        /// <summary>
        /// Returns the file size in whole MB, rounded down, with a minimum of 1 (for example
        /// 5,000,000 bytes gives 4, and 300 bytes gives 1). Returns -1 when the file at _path does
        /// not exist.
        /// </summary>
        public override int GetDBSize()
        {           
            if (File.Exists(_path))
            {
                long l = new FileInfo(_path).Length;
                if (l <= 0)
                    return 1;
                l = l / 1048576; //Convert to MB
                if (l > 0)
                    return (Int32)l;
                else
                    return 1;

            }

            return -1;
        }        
    }
}
