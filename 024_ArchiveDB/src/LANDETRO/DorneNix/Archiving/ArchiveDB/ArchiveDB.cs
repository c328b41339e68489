using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.Common.Logging;

namespace LANDETRO.DorneNix.Archiving.ArchiveDB
{
    /// <summary>
    /// COM-visible class behind the archiving setup screens; a call to TestDatabase must come
    /// before CheckSchema, which uses the connection it stores.
    /// </summary>
    [GuidAttribute("0048C142-CD24-4db4-8B5B-9191DBE2B989")]
    public class ArchiveDB
    : IArchivingUI
    {
        IArchiveConnection archiveDb;
        LANDETRO.DorneNix.Common.EnumDataStoreType m_dbType;
        String m_dbName;
        String m_dbuser, m_dbpass, m_dbserver;
        /// <summary>
        /// Only TestDatabase and CheckSchema set this; CreateDatabase failures are only logged.
        /// </summary>
        String m_LastError;

        //The current DBVersion the code is expecting
        private int DBCurrentVersion = 3;

        public ILogger log;

        /// <summary>
        /// Fields start as empty strings rather than null, so GetLastError returns an empty string
        /// until an error occurs.
        /// </summary>
        public ArchiveDB()
        {

            LANDETRO.Common.Logging.LogManager.Initialize("HKEY_LOCAL_MACHINE\\Software\\LANDETRO Fax & Voice\\DorneNix\\Config");
            log = LogManager.GetLogger("ArchiveDB");
            m_dbName = "";
            m_dbuser = "";
            m_dbpass = "";
            m_dbserver = "";
            m_LastError = "";

        }

        /// <summary>
        /// Returns false on any exception or unknown type, with the message kept for GetLastError.
        /// </summary>
        public bool TestDatabase(int databaseType, string dbName, string dbuser, string dbpass, string dbserver)
        {
            log.Info("Archive: Test DB");

            // The integer from the COM caller is cast without a range check; values outside the
            // enum land in the default branch.
            m_dbType = (LANDETRO.DorneNix.Common.EnumDataStoreType)databaseType;
            m_dbName = dbName;
            m_dbuser = dbuser;
            m_dbpass = dbpass;
            m_dbserver = dbserver;
            try
            {
                switch (m_dbType)
                {
                    case LANDETRO.DorneNix.Common.EnumDataStoreType.FireBird:
                        // The server argument is not passed here, since this store is a local
                        // embedded database.
                        FireBirdConnectionString fbcs = new FireBirdConnectionString(m_dbuser, dbName, m_dbpass);
                        archiveDb = LANDETRO.DorneNix.Archiving.DataLayer.FactoryDataConnection.GetArchiveStore(fbcs);
                        break;
                    case LANDETRO.DorneNix.Common.EnumDataStoreType.MSSQL:
                        SQLConnectionString cs = new SQLConnectionString(m_dbserver, m_dbName, m_dbuser, m_dbpass);
                        archiveDb = LANDETRO.DorneNix.Archiving.DataLayer.FactoryDataConnection.GetArchiveStore(cs);
                        break;
                    case LANDETRO.DorneNix.Common.EnumDataStoreType.MArc:
                        // Assumes a non-empty server string: an empty one throws here and is
                        // reported through the catch below.
                        char c = m_dbserver[m_dbserver.Length - 1];
                        if (c.Equals('/') || c.Equals('\\'))
                            m_dbserver = m_dbserver.Remove(m_dbserver.Length - 1);

                        LANDETROArchiverConnectionString gfiarccs = new LANDETROArchiverConnectionString(m_dbuser, m_dbpass, m_dbserver);
                        String s = gfiarccs.ConnectionString;

                        // The archiver is not a schema-bearing store, so CheckSchema afterwards
                        // reports an uninitialized connection.
                        archiveDb = null;
                        LANDETRO.DorneNix.Archiving.DataLayer.FactoryDataConnection.GetDataDestination(gfiarccs);
                        break;

                    default:
                        m_LastError = "Unknown database type";
                        archiveDb = null;
                        return false;
                }
                log.Info("Archive: connection open successfully");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                m_LastError = ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Returns false for an unknown type only if CreateStore rejects an empty connection
        /// string, since no branch sets one.
        /// </summary>
        public bool CreateDatabase(int databaseType, string databaseFullPath, string dbuser, string dbpass, string dbserver)
        {
            bool result = false;

            m_dbType = (LANDETRO.DorneNix.Common.EnumDataStoreType)databaseType;
            log.Info("Archive: Create DB");
            try
            {
                string connection = "";
                switch (m_dbType)
                {
                    case LANDETRO.DorneNix.Common.EnumDataStoreType.FireBird:
                        FirebirdSql.Data.FirebirdClient.FbConnectionStringBuilder csb = new FirebirdSql.Data.FirebirdClient.FbConnectionStringBuilder();
                        csb.Database = databaseFullPath;
                        csb.DataSource = "localhost";
                        csb.Charset = "UTF8";
                        csb.UserID = dbuser;
                        csb.Password = dbpass;
                        csb.Dialect = 3;
                        csb.Pooling = true;
                        csb.ConnectionLifeTime = 15;
                        // The embedded engine runs in-process through fbembed.dll in the install
                        // root, so no separate server is needed.
                        csb.ServerType = FirebirdSql.Data.FirebirdClient.FbServerType.Embedded;
                        string installDirectory = LANDETRO.DorneNix.Common.FMDirectory.GetRootDirectory();
                        csb.ClientLibrary = (installDirectory + "\\fbembed.dll").Replace('\\', System.IO.Path.DirectorySeparatorChar);
                        connection = csb.ConnectionString;
                        break;
                    case LANDETRO.DorneNix.Common.EnumDataStoreType.MSSQL:
                        SQLConnectionString cs = new SQLConnectionString(dbserver, databaseFullPath, dbuser, dbpass);
                        connection = cs.ConnectionString;
                        break;
                }

                result = FactoryDataConnection.CreateStore(m_dbType, connection);
                return result;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                result = false;
            }
            return result;
        }


        public bool CheckSchema()
        {
            log.Info("Archive: Check DB");
            if (archiveDb != null)
            {
                //Is the DB Current, if its old then we dont want to check schema
                //as that may cause exceptions in that the schema is different to what 
                //we expect now. instead tell the caller to taken the DB off line and allow the
                //user to upgrade it 
                int currentVersion = archiveDb.GetSchemaVersion();
                // Any version other than 3, older or newer, returns false without validating.
                if (currentVersion != DBCurrentVersion)
                {
                    log.Info("Archive: Old DB Version");
                    return false;
                }

                return archiveDb.ValidateSchema();
            }
            else
            {
                // Reached before any TestDatabase call, after a failed one, or after testing the
                // archiver.
                m_LastError = "Database connection was not initialized.";
                return false;
            }
        }


        public string GetLastError()
        {
            return m_LastError;
        }
    }
}
