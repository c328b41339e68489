namespace LANDETRO.DorneNix.Upgrade.Plugins.Archiving
{
    using System;
    using System.Collections.Generic;
    using System.Data.OleDb;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using LANDETRO.Common.Logging;
    using LANDETRO.DorneNix.Archiving.DataLayer;
    using LANDETRO.DorneNix.Archiving.DataLayer.Common;
    using LANDETRO.DorneNix.Archiving.Migration.Core;
    using LANDETRO.DorneNix.Archiving.Migration.Core.Factories;
    using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;
    using LANDETRO.DorneNix.Common;
    using LANDETRO.DorneNix.Common.ConnectionStrings;
    using LANDETRO.DorneNix.Utilities.Extensions;

    /// <summary>
    /// Base Archiving DB upgrade.
    /// </summary>
    internal class BuildBefore2015
    {
        #region internal member variables.

        /// <summary>
        /// Holds a logger to dump 
        /// </summary>
        private static ILogger Logger { get; set; }
        #endregion internal member variables.

        #region Constructor.
        /// <summary>
        /// Construction
        /// </summary>
        public BuildBefore2015(ILogger logger)
        {
            Logger = logger;
        }
        #endregion Constructor.

        #region Public Method
        /// <summary>
        /// Performs copy of DLE DB to archiving DB.
        /// </summary>
        public bool Upgrade()
        {
            try
            {
                // A disabled archive is treated as success so the overall upgrade continues rather
                // than failing on an installation with nothing to migrate.
                if (!this.IsArchivingEnabled())
                {
                    Logger.InfoForce("WARNING: Archiving not enabled, nothing to update.");
                    //no exception as it is valid.
                    return true;
                }

                Logger.InfoForce("Retrieving current archive settings ....");
                IConnectionString source = this.GetArchiveConnection();

                if (source == null)
                {
                    //already used the logger inside function
                    Logger.InfoForce("Error: could not load a valid configured archive connection string.");
                    return false;
                }

                // Only SQL Server and Access archives are handled here; any other store type
                // returns false without touching the service.
                if (source.DataStoreType == EnumDataStoreType.MSSQL)
                {
                    Logger.InfoForce("Configured archive connection is an SQL connection, schema needs to be upgraded.");
                    Logger.InfoForce("ConnectionDetails: URL: [{0}] Database: [{1}]", source.URI, source.Database);

                    // The service is stopped and the archiver plugin disabled before the schema
                    // changes so nothing writes to the archive while the migration tool runs.
                    Logger.InfoForce("Stopping ATTENDENT ...");
                    LANDETRO.DorneNix.Common.DorneNixServiceController.StopService(LANDETRO.DorneNix.Common.EnumDorneNixServices.FM_ATTENDENT);

                    Logger.InfoForce("Changing PLUGIN 'Plugins.Archiver.dll' STATE to FALSE ...");
                    DorneNixPluginAttendantController.ChangePluginState("Plugins.Archiver.dll", false);

                    // The finally block re-enables the plugin and restarts the service even when
                    // the upgrade or cache import throws; the exception still reaches the outer
                    // catch and yields false.
                    try
                    {
                        this.SQLUpgrade(source);
                        this.ConvertDLECacheItems();
                    }
                    finally
                    {
                        Logger.InfoForce("Changing PLUGIN 'Plugins.Archiver.dll' STATE to TRUE ...");
                        DorneNixPluginAttendantController.ChangePluginState("Plugins.Archiver.dll", true);
                        Logger.InfoForce("Restart ATTENDENT...");
                        DorneNixServiceController.RestartService(EnumDorneNixServices.FM_ATTENDENT);
                    }
                }
                
                else if (source.DataStoreType == EnumDataStoreType.MSAccess)
                {
                    Logger.InfoForce("Configured archive connection is an Access connection, data needs to be migrated.");
                    Logger.InfoForce("ConnectionDetails: URL: [{0}]", source.URI);

                    // Unlike the SQL branch, the Access path does not stop the service or disable
                    // the plugin before migrating.
                    this.AccessUpgrade(source);
                    this.ConvertDLECacheItems();
                }
                else
                {
                    Logger.InfoForce("Error: invalid connection type, upgrade not supported.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error::Exception:", ex);
                return false;
            }

            return true;
        }
        #endregion Public Method

        #region Private Methods

        /// <summary>
        /// Checks if archiving is enabled in kes.  If the archiving key is present
        /// it is most likely that archiving is installed, however it is also possible
        /// that archiving may have been disabled, in which case this procedure should 
        /// exit.
        /// </summary>
        /// <returns>true if archiving is enabled, false otherwise.</returns>
        private bool IsArchivingEnabled()
        {
            bool retVal = false;
            string sPath = FMDirectory.GetRootDirectory();
            // GetRootDirectory is concatenated directly, so it must end with a path separator for
            // this path to resolve.
            sPath += @"data\databases\fmdb_rul.mdb";
            try
            {
                string connectionString = new AccessConnectionString(sPath).ConnectionString;
                using (OleDbConnection dbConnection = new OleDbConnection(connectionString))
                {
                    dbConnection.Open();
                    using (OleDbCommand command = new OleDbCommand("SELECT * FROM tb_general WHERE ID='IFM_FLAGS';", dbConnection))
                    {
                        using (OleDbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string sValue = reader.GetDBValue<string>("value");
                                // int.Parse throws on a null or non-numeric value; the catch below
                                // then reports archiving as disabled.
                                int iValue = int.Parse(sValue);

                                // Bit 16384 (0x4000) of the IFM_FLAGS value marks archiving as
                                // enabled; only the first matching row is examined.
                                if ((iValue & 16384) != 16384)
                                {
                                    break;
                                }

                                retVal = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.InfoForce("ArchiveUpgrader::IsArchvingEnabled::Exception: failed create connection [{0}].", sPath);
                Logger.Error(ex);

                //check next time perhaps it is missing but get back due to err on access lock.
            }

            return retVal;
        }

        /// <summary>
        /// Executes an Access to SQL upgrade.
        /// </summary>
        private void SQLUpgrade(IConnectionString source)
        {
            //call to store the config string where the new system expects it to be
            try
            {
                Logger.InfoForce("Creating connection in FM_RULES ...");
                // The connection string is saved and the service started before the migration tool
                // runs; the service is restarted again by the caller's finally block.
                DorneNixConfiguration.CreateNewArchiveConnectionString(source);

                Logger.InfoForce("Start ATTENDENT ...");
                DorneNixServiceController.StartService(EnumDorneNixServices.FM_ATTENDENT);
            }
            catch(Exception )
            {
                Logger.InfoForce("ArchiveUpgrader::AccessUpgrade:Exception: failed create connection [{0}].", source.URI);
                throw;
            }

            Logger.InfoForce("Starting SQLUPGRADE ... ({0})", source.URI);
            // The stored password is decrypted in place on the source object so the connection
            // string handed to the migration tool carries the plain password.
            source.Password = SimpleEncryption.SimpleDecrypt(source.Password);
            // Mode 2 of the migration tool upgrades an SQL Server schema; the whole connection
            // string is passed as one quoted argument.
            this.StartMigrationToolProcess(string.Format("SCHEMA_UPGRADE 2 {0}", QuoteArgument(source.ConnectionString)));
            Logger.InfoForce("SQLUPGRADE READY!!!. ");
        }

        /// <summary>
        /// Run Access upgrade
        /// </summary>
        private void AccessUpgrade(IConnectionString source)
        {
            // The new store always lives at archive\FM_ARCHIVING.FDB under the root directory, so
            // reruns find it and reuse it instead of creating it again.
            FireBirdConnectionString destination = new FireBirdConnectionString("landetro", FMDirectory.GetRootDirectory() + @"archive\FM_ARCHIVING.FDB", 
                "<ARCHIVE_STORE_PASSWORD>");

            //create fire bird archive store.
            if (!File.Exists(destination.URI))
            {
                Logger.InfoForce("Creating Firebird store [{0}] ...", destination.URI);
                bool success = false;
                try
                {
                    success = FactoryDataConnection.CreateStore(EnumDataStoreType.FireBird, destination.ConnectionString);
                    if (!success)
                    {
                        // A false result is turned into an exception so the caller's catch logs it
                        // and the upgrade reports failure.
                        throw new Exception("'CreateStore' returned false");
                    }
                }
                catch (Exception)
                {
                    Logger.InfoForce("ArchiveUpgrader::AccessUpgrade:Exception: failed to create Firebird store.");
                    throw;
                }
            }
            else
            {
                Logger.InfoForce("Warning: Firebird store already exists [{0}]", destination.URI);
            }

            //call to store the config string where the new system expects it to be
            try
            {
                Logger.InfoForce("Creating connection in FM_RULES ...");
                DorneNixConfiguration.CreateNewArchiveConnectionString(destination);

                Logger.InfoForce("Restarting ATTENDENT...");
                DorneNixServiceController.RestartService(EnumDorneNixServices.FM_ATTENDENT);
            }
            catch (Exception)
            {
                Logger.InfoForce("ArchiveUpgrader::AccessUpgrade:Exception: failed create connection [{0}].", destination.URI);
                throw;
            }
               
            // Arguments are source type 0 with the Access file path, then destination type 1 with
            // the Firebird file path.
            this.StartMigrationToolProcess(string.Format("0 {0} 1 {1}", QuoteArgument(source.URI), QuoteArgument(destination.URI)));
        }

        /// <summary>
        /// Quotes a value as a single command line argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;

            foreach (char character in value ?? string.Empty)
            {
                if (character == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes not followed by a quote are emitted unchanged; before a quote they
                // become 2n+1 so the quote stays literal.
                builder.Append('\\', character == '"' ? (backslashes * 2) + 1 : backslashes);
                builder.Append(character);
                backslashes = 0;
            }

            builder.Append('\\', backslashes * 2);
            return builder.Append('"').ToString();
        }

        /// <summary>
        /// Start Migration Tool Process.
        /// </summary>
        private void StartMigrationToolProcess(string arguments)
        {
            try
            {
                Logger.InfoForce("Starting Migration tool ...");
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = FMDirectory.GetRootDirectory() + @"Archiving.Migration.UI.WpfApp.exe";
                startInfo.Arguments = arguments;

                Logger.InfoForce("Waiting for Migration tool to finish ...");
                // Blocks until the tool exits; its exit code is not checked, so a tool that fails
                // but exits still counts as success here.
                Process.Start(startInfo).WaitForExit();
                Logger.InfoForce("Migration tool ready.");
            }
            catch (Exception)
            {
                Logger.InfoForce("StartUpgradeProcess::Exception: failed so start upgrade process.");
                throw;
            }
        }

        /// <summary>
        /// Converts the DLE.
        /// </summary>
        private void ConvertDLECacheItems()
        {
            Logger.InfoForce("Checking DLE Caches for any item(s) ...");
            // Each folder may hold several .chc cache files; each file is imported on its own.
            string[] smsLocation = this.GetCacheLocation(FMDirectory.GetRootDirectory() + "OLD_DLE_SMS"); // CAREFUL WITH UPGRADES - POssible to get the wrong path
            string[] faxLocation = this.GetCacheLocation(FMDirectory.GetRootDirectory() + "OLD_DLE_FAX");  // CAREFUL WITH UPGRADES - POssible to get the wrong path

            foreach (string sms in smsLocation)
            {
                if (!string.IsNullOrWhiteSpace(sms) && File.Exists(sms))
                {
                    Logger.InfoForce("Opening SMS cache [{0}]", sms);
                    try
                    {
                        MigrationTracker smsEmailTracker = new MigrationTracker();
                        MigrationTracker smsAttachmentTracker = new MigrationTracker();

                        // Items are copied into the XML archive cache without deleting them from
                        // the source, and per-item errors are ignored, so running this again can
                        // import the same items again.
                        IMigrator migrator = FactoryMigrators.Construct_ArchiveMigrator(
                            new AccessConnectionString(sms),
                            new XMLConnectionString(FMDirectory.ArchiveCacheDirectory),
                            false, //dont delete from source
                            true); //ignore errors.
                        migrator.Start(EnumSourceTables.SmsIn, smsEmailTracker);
                        migrator.Start(EnumSourceTables.SmsOut, smsAttachmentTracker);
                    }
                    catch (Exception ex)
                    {
                        // A failing cache file is logged and skipped so the remaining caches are
                        // still imported.
                        Logger.InfoForce("ConvertDLECacheItems::Exception: (skipping sms cache)", ex);
                    }
                }
                else
                {
                    Logger.InfoForce("No valid SMS cache file found.");
                }
            }

            foreach (string fax in faxLocation)
            {
                if (!string.IsNullOrWhiteSpace(fax) && File.Exists(fax))
                {
                    Logger.InfoForce("Opening Fax Cache [{0}]", fax);
                    try
                    {
                        MigrationTracker faxEmailTracker = new MigrationTracker();
                        MigrationTracker faxAttachmentTracker = new MigrationTracker();

                        IMigrator migrator = FactoryMigrators.Construct_ArchiveMigrator(
                            new AccessConnectionString(fax),
                            new XMLConnectionString(FMDirectory.ArchiveCacheDirectory),
                            false, //dont delete from source
                            true); //ignore errors.
                        migrator.Start(EnumSourceTables.FaxIn, faxEmailTracker);
                        migrator.Start(EnumSourceTables.FaxOut, faxAttachmentTracker);
                    }
                    catch (Exception ex)
                    {
                        Logger.InfoForce("ConvertDLECacheItems::Exception: (skipping fax cache)", ex);
                    }
                }
                else
                {
                    Logger.InfoForce("No valid fax cache file found.");
                }
            }
        }

        /// <summary>
        /// Obtains the DLE cache location.  There are many alternatives as to how this is obtained.  
        /// 1. Obtain by reverse engineering from location of archive and if nothing found then hard code.
        /// 2. Hard code.
        ///		
		/// </summary>
        /// <param name="path">The path that must be checked for DLE cache files.</param>
        /// <returns></returns>
        private string[] GetCacheLocation(string path)
        {
            List<String> folderLocation = new List<string>();

            try
            {
                //check for any dle*.chc files and add to string array.
                folderLocation.AddRange(Directory.EnumerateFiles(path, @"*.chc"));
            }
            catch (Exception ex)
            {
                Logger.Error("GetCacheLocation::Exception: failed to get DLE cache path from [{0}], exception: [{1}]", path, ex.ToString());
            }
            
            return folderLocation.ToArray();
        }

        /// <summary>
        /// Get the archive connection.
        /// </summary>
        private IConnectionString GetArchiveConnection()
        {
            string sPath = FMDirectory.GetRootDirectory();
            sPath += @"config.mdb";

            //make sure the file is there.
            if (!File.Exists(sPath))
            {
                Logger.InfoForce("GetArchiveConnection: [{0}] configuration file does not exist.", sPath);
                return null;
            }

            IConnectionString source = null;

            // Retrieve the required data from the 'config.mdb' file.
            try
            {
                using (OleDbConnection conn = new OleDbConnection(new AccessConnectionString(sPath).ConnectionString))
                {
                    conn.Open();

                    using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM dledb", conn))
                    {
                        using (OleDbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int id = 0;
                                string path = "";
                                string user = "";
                                string password = "";
                                string database = "";
                                string server = "";

                                // Only the first row of dledb is used; further archive locations
                                // are ignored.
                                id = reader.GetDBValue<int>("id");     // used to identify the archive location
                                int storeType = reader.GetDBValue<int>("dbbackend");    //0= access; 1 = sql; 2=ldap
                                int uri_type = reader.GetDBValue<int>("dbtype");      //0= uri; 1 = dsn;

                                path = reader.GetDBValue<string>("dbpath");           //Value used before data migration
                                server = reader.GetDBValue<string>("dbserver");       //Value used after data migration
                                database = reader.GetDBValue<string>("dbdatabase");   //Value used after data migration
                                user = reader.GetDBValue<string>("dbuser");           //Value used after data migration
                                password = reader.GetDBValue<string>("dbpass");       //Value used after data migration

                                // Any backend other than 0 is read as SQL Server, including the
                                // value the column comment lists for LDAP.
                                if (storeType == 0)                                   //Access
                                {
                                    source = new AccessConnectionString(path);
                                }
                                else
                                {
                                    source = new SQLConnectionString(server, database, user, password);
                                }                        

                                // check only reason for while loop is to be able to break from it.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Logger.InfoForce("GetArchiveConnection::Exception: failed to retrieve required info from config.mdb.");
                throw;
            }

            // Null when the table has no rows, which the caller reports as an invalid
            // configuration.
            return source;
        }
        #endregion Private Methods
    }
}
