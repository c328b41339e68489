using System;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Data.OleDb;
using LANDETRO.Common.Logging;
using System.Data;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.ArchiveViewer.IDatabase;

namespace LANDETRO.DorneNix.ArchiveViewer.DBConnection
{
    /// <summary>
    /// Reads fax server settings from the registry and the configuration database, falling back to
    /// the Globals defaults when a lookup fails.
    /// </summary>
    public static class FMConfigurationManager
    {
        private static ILogger _log = LogManager.GetLogger("ArchiveViewer");

        /// <summary>
        /// Returns the license key stored in the configuration database under the database folder,
        /// or DEFAULT_LICENSEKEY when the row is missing or its value is NULL.
        /// </summary>
        public static string GetLicenseKey()
        {
            string path = FMConfigurationManager.GetDbPath();
            string rulDBpath = Path.Combine(path, Globals.CONFIG_NAME);
            string configConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + rulDBpath;
            string licenseKeyQuery = "SELECT value FROM tb_general WHERE id='IFM_Reg_Key'";
            String value;
            try
            {
                using (OleDbConnection rulDatabaseConnection = new OleDbConnection(configConnectionString))
                {
                    rulDatabaseConnection.Open();

                    using (OleDbCommand archiveConnectionCommand = new OleDbCommand(licenseKeyQuery, rulDatabaseConnection))
                    {
                        using (OleDbDataReader rulDatabaseReader = archiveConnectionCommand.ExecuteReader())
                        {
                            // Only the first row is read; a NULL value is treated like a missing
                            // row rather than returned as null.
                            if (rulDatabaseReader.Read() && !rulDatabaseReader.IsDBNull(0))
                            {
                                value = rulDatabaseReader.GetString(0);
                                return value;
                            }
                        }
                    }
                }
                return Globals.DEFAULT_LICENSEKEY;
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("ConfigurationManager: LoadConfig failed with: {0}", ex.Message));
                // Rethrown so a failure to read the database is not mistaken for an evaluation
                // install.
                throw;
            }
        }

        /// <summary>
        /// Builds one archive connection from the configured archive connection strings. If several
        /// are Firebird or SQL Server, the last one in the list wins.
        /// </summary>
        public static IArchiveConnection GetArchiveConnection()
        {
            _log.Info("ConfigurationManager: Retrieving archive connection");

            bool archiveEnabled = false;
            IArchiveConnection conn = null;
            try
            {
                IConnectionString[] archiveConnections = DorneNixConfiguration.GetArchiveConnections(false, true);
                foreach (IConnectionString archiveConnection in archiveConnections)
                {
                    switch (archiveConnection.DataStoreType)
                    {
                        case EnumDataStoreType.FireBird:
                            archiveEnabled = true;
                            // The Firebird archive also needs the reporting connection, which
                            // FirebirdArchiveConnection uses for the fax image queries.
                            IConnectionString rulConnection = DorneNixConfiguration.GetReportingConnectionString();
                            conn = new FirebirdArchiveConnection(rulConnection.ConnectionString, archiveConnection.ConnectionString);
                            break;
                        case EnumDataStoreType.MSSQL:
                            archiveEnabled = true;
                            conn = new MSSQLArchiveConnection(archiveConnection.ConnectionString);
                            break;
                        case EnumDataStoreType.MSAccess:
                            // Access entries never set archiveEnabled, so a list holding only
                            // Access entries ends in the "not enabled" exception below.
                            _log.Warn("ConfigurationManager: LANDETRO Archiver connection is not supported with this application!");
                            break;
                        default:
                            break;
                    }
                }
                
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("ConfigurationManager: LoadConfig failed with: {0}", ex));
                throw;
            }
            // Also reached when the list is empty, so conn is never returned as null.
            if (!archiveEnabled)
            {
                _log.Error("ConfigurationManager: Archiving is not enabled!");
                throw new Exception("Archiving is not enabled!!");
            }

            return conn;
        }
        #region Configuration

        /// <summary>
        /// A missing registry key makes OpenSubKey return null, and the resulting exception falls
        /// through to the default. A missing value inside an existing key returns null instead.
        /// </summary>
        public static string GetFmPath()
        {
            try
            {
                using(RegistryKey FM = Registry.LocalMachine.OpenSubKey(Globals.REGISTRY_FM, false))
                {
                    return (String) FM.GetValue(Globals.REGISTRYKEY_PATH);
                }
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("ConfigurationManager: getDbPath failed with: {0}", ex.Message));
                return Globals.DEFAULT_PATH;
            }
        }

        /// <summary>
        /// Same fallback rules as GetFmPath: default only when the key is missing, null when just
        /// the value is missing.
        /// </summary>
        public static string GetDbPath()
        {
            try
            {
                using (RegistryKey FM = Registry.LocalMachine.OpenSubKey(Globals.REGISTRY_FMCONFIG, false))
                {
                    return (String)FM.GetValue(Globals.REGISTRYKEY_DBPATH);
                }
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("ConfigurationManager: getDbPath failed with: {0}", ex.Message));
                return Globals.DEFAULT_DBPATH;
            }
        }

        public static string GetXmlApiFolder()
        {
            try
            {
                using (RegistryKey fmconfig = Registry.LocalMachine.OpenSubKey(Globals.REGISTRY_FMCONFIG, false))
                {
                    return (string) fmconfig.GetValue(Globals.REGISTRYKEY_XMLAPIFOLDER);
                }
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("ConfigurationManager: getXmlApiFolder failed with: {0}", ex.Message));
                // The fallback is built from GetFmPath, so it becomes "..\XMLAPI" when that also
                // falls back.
                return Path.Combine(FMConfigurationManager.GetFmPath(), Globals.XMLAPIDEFAULTFOLDER);
            }
        }


        /// <summary>
        /// Returns 0 when the key or value is missing or the value is not stored as a DWORD, since
        /// the unboxing cast throws.
        /// </summary>
        public static int GetFMMajorVersion()
        {
            try
            {
                using (RegistryKey fm = Registry.LocalMachine.OpenSubKey(Globals.REGISTRY_FM, false))
                {
                    return (Int32)fm.GetValue(Globals.REGISTRYKEY_MAJORVER);
                }
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("ConfigurationManager: getFMMajorVersion failed with: {0}", ex.Message));
                return 0;
            }

        }

        public static string GetResendPickupFilder()
        {
            string fmpath = FMConfigurationManager.GetFmPath();

            // The pickup folder constant ends in a separator, so the result is a folder path with
            // a trailing backslash.
            return Path.Combine(fmpath, Globals.WSAPIPICKUPFOLDER);
        }

        public static string GetLanguage()
        {
            try
            {
                using (RegistryKey FMLang = Registry.LocalMachine.OpenSubKey(Globals.REGISTRY_FMCONFIG, false))
                {
                    return (String)FMLang.GetValue(Globals.REGISTRYKEY_LANGUAGE);
                }
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("ConfigurationManager: getLanguage failed with: {0}", ex.Message));
                return Globals.DEFAULT_LANGUAGE;
            }
        }
        #endregion
    }
}
