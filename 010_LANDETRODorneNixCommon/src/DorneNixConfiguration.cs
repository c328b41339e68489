using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using interop.fmcfgdb;
using LANDETRO.DorneNix.Common.ConnectionStrings;

namespace LANDETRO.DorneNix.Common
{
    /// <summary>
    /// Static helpers over the COM configuration store. Archive methods share one cached store
    /// object; line and licence reads open their own and close it.
    /// </summary>
    public static class DorneNixConfiguration
    {
        #region DB Caching
        private static IGFIDB _cachedDBRules = null;
        #endregion

        #region General Settings Methods
        /// <summary>
        /// Prefers the first SQL Server archive connection, otherwise falls back to the local
        /// reporting Firebird database, so it never returns null.
        /// </summary>
        public static IConnectionString GetReportingConnectionString()
        {
            IConnectionString connectionString = null;

            // Both flags are true, yet only enabled rules ever produce a connection further down,
            // so disabled rules are still skipped here.
            IConnectionString[] connections = GetArchiveConnections(true, true);
            if (connections != null)
            {
                foreach (var conn in connections)
                {
                    if (conn.DataStoreType == EnumDataStoreType.MSSQL)
                    {
                        connectionString = conn;
                        break;
                    }
                }
            }

            if (connectionString == null)
                connectionString = DorneNixConfiguration.GetFirebirdMetaConnection();

            return connectionString;
        }
        #endregion
        #region Archive Data Methods
        /// <summary>
        /// Gets the active anrchive connections based on the configuration.
        /// </summary>
        /// <param name="disabledConnections">if set to <c>true</c> [disabled connections].</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">GetAchiveConnections: could not get enumeration object for database.</exception>
        public static IConnectionString[] GetArchiveConnections(bool disabledConnections = false, bool passwordEncyrpted = true)
        {
            IGFIDB db = null;

            IList<LANDETRO.DorneNix.Common.ConnectionStrings.IConnectionString> connections = new List<Common.ConnectionStrings.IConnectionString>();
            try
            {
                db = getCachedDBRules();
                IGFIRULEDB ruleDB = (interop.fmcfgdb.IGFIRULEDB)(db);
                EnumLANDETRORules rules = ruleDB.EnumRules("", "archiveconnections");
                if (rules == null)
                    throw new Exception("GetAchiveConnections: could not get enumeration object for database.");
                // Reads one rule per call until the enumerator hands back null, which is the only
                // exit from this loop.
                do
                {
                    uint nrEntriesRead = 0;
                    GFIRULE landetroRule = null;
                    rules.Next(1, out landetroRule, ref nrEntriesRead);
                    if (landetroRule == null)
                        break;
                    else
                    {
                        IGFIRULE rule = landetroRule;
                        // These casts run outside the inner try, so a rule missing a value or
                        // holding the wrong type aborts the whole read and propagates.
                        int enabled = (int)rule.GetValue("Archive_Enabled");
                        if (disabledConnections || enabled == 1) //read archive only if it's enabled
                        {
                            string archiveServer = (string)rule.GetValue("Archive_Server");
                            string archiveUserName = (string)rule.GetValue("Archive_UserName");
                            string archivePassword = (string)rule.GetValue("Archive_Password");
                            string archiveDbName = (string)rule.GetValue("Archive_DataBase");
                            int lockedState = (int)rule.GetValue("Archive_Locked");
                            int nextWarningState = (int)rule.GetValue("Archive_NextWarning");
                            EnumDataStoreType archiveType = (EnumDataStoreType)rule.GetValue("Archive_DataStoreType");

                            //the password is saved encyrpted. We need to call simple decypher
                            if (passwordEncyrpted && !string.IsNullOrWhiteSpace(archivePassword))
                                archivePassword = SimpleEncryption.SimpleDecrypt(archivePassword);

                            // Any failure while building a single connection object drops that
                            // entry silently, so one bad rule does not hide the others.
                            try
                            {
                                IConnectionString connString = null;

                                // This second check matters when disabledConnections is true. A
                                // disabled rule still reaches this point but creates no
                                // connection.
                                if (Convert.ToBoolean(enabled))
                                {
                                    switch (archiveType)
                                    {
                                        case EnumDataStoreType.Invalid:
                                            break;
                                        case EnumDataStoreType.MSAccess:
                                            connString = new AccessConnectionString(archiveServer);
                                            break;
                                        case EnumDataStoreType.FireBird:
                                            connString = new FireBirdConnectionString(archiveUserName, archiveServer, archivePassword);
                                            break;
                                        case EnumDataStoreType.MSSQL:
                                            connString = new SQLConnectionString(archiveServer, archiveDbName, archiveUserName, archivePassword);
                                            break;
                                        case EnumDataStoreType.MArc:
                                            connString = new LANDETROArchiverConnectionString(archiveUserName, archivePassword, archiveServer);
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                if (connString != null)
                                {
                                    // The stored value is an integer flag, and any non-zero value
                                    // counts as locked.
                                    if (lockedState == 0)
                                        connString.Locked = false;
                                    else
                                        connString.Locked = true;

                                    connString.NextWarningSize = nextWarningState;
                                    connections.Add(connString);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                } while (true);
            }
            catch (Exception)
            {
                throw;
            }




            return Enumerable.ToArray(connections);
        }

        /// <summary>
        /// Edits the existing connection status.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <exception cref="System.Exception">EditExistingConnectionStatus: could not get enumeration object for database.</exception>
        public static void EditExistingConnectionStatus(IConnectionString conn)
        {
            if (conn == null)
                throw new ArgumentException();

            IGFIDB db = null;

            try
            {
                db = getCachedDBRules();
                IGFIRULEDB ruleDB = (interop.fmcfgdb.IGFIRULEDB)(db);
                EnumLANDETRORules rules = ruleDB.EnumRules("", "archiveconnections");
                if (rules == null)
                    throw new Exception("EditExistingConnectionStatus: could not get enumeration object for database.");
                bool found = false;
                do
                {
                    uint nrEntriesRead = 0;
                    GFIRULE landetroRule = null;
                    rules.Next(1, out landetroRule, ref nrEntriesRead);
                    if (landetroRule == null)
                        break;
                    else
                    {
                        IGFIRULE rule = landetroRule;
                        EnumDataStoreType archiveType = (EnumDataStoreType)rule.GetValue("Archive_DataStoreType");
                        // Updates only the lock flag and next-warning size. Server, credentials
                        // and database stay as stored.
                        if (conn.DataStoreType == archiveType)
                        {
                            found = true;
                            rule.SetValue("Archive_Locked", (conn.Locked == true ? 1 : 0));
                            rule.SetValue("Archive_NextWarning", conn.NextWarningSize);
                            ruleDB.Write(landetroRule, false);
                            break;
                        }
                    }

                } while (true);

                if (!found)
                    throw new Exception(string.Format("EditExistingConnectionStatus: could not find [{0}] connection string.", conn.DataStoreType));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the new connection string.
        /// </summary>
        /// <param name="conn">The conn.</param>
        /// <exception cref="System.Exception">CreateNewConnectionString: could not get enumeration object for database.</exception>
        public static void CreateNewArchiveConnectionString(IConnectionString conn)
        {
            if (conn == null)
                throw new ArgumentException();

            IGFIDB db = null;
            try
            {
                db = getCachedDBRules();
                IGFIRULEDB ruleDB = (interop.fmcfgdb.IGFIRULEDB)(db);
                GFIRULE rule = ruleDB.GetNewRule("archiveconnections");
                if (rule == null)
                    throw new Exception("CreateNewConnectionString: could not get enumeration object for database.");

                string password = conn.Password;
                string userName = conn.UserName;
                string uri = conn.URI;
                string database = conn.Database;

                // The new rule starts enabled and unlocked, with a next-warning size of zero.
                rule.SetValue("id", Guid.NewGuid().ToString());
                rule.SetValue("Archive_Enabled", 1);
                // The password is written exactly as the caller gives it. GetArchiveConnections
                // with passwordEncyrpted true will run SimpleDecrypt on it when reading back.
                rule.SetValue("Archive_Password", password);
                rule.SetValue("Archive_UserName", userName);
                rule.SetValue("Archive_DataBase", database);
                rule.SetValue("Archive_Server", uri);
                rule.SetValue("Archive_Locked", 0);
                rule.SetValue("Archive_NextWarning", 0);
                rule.SetValue("Archive_DataStoreType", conn.DataStoreType);
                ruleDB.Write(rule, false);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region General Flags  Methods
        /// <summary>
        /// Always returns 0, because nothing is ever assigned to flags.
        /// </summary>
        public static int GetGeneralFlags()
        {
            int flags = 0;
            IGFIDB db = null;
            try
            {
                db = getCachedDBRules();
                IGFIRULEDB ruleDB = (interop.fmcfgdb.IGFIRULEDB)(db);

                EnumLANDETRORules rules = ruleDB.EnumRules("", "general");
                GFIRULE rule = ruleDB.Read("FLAGS");
            }
            catch (Exception)
            {
                throw;
            }
            return flags;
        }
        #endregion
        #region Line Management  Methods
        /// <summary>
        /// Gets the list of configured line numbers.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Exception">GetConfiguredLineNumbers: could not get enumeration object for database.</exception>
        public static IList<int> GetConfiguredLineNumbers()
        {
            IGFIDB db = null;
            IList<int> configuredLines = new List<int>();
            try
            {
                // Must not use getCachedDBRules here: the finally block closes this object, and
                // closing the shared one would break later archive calls.
                db = OpenDBRules();
                IGFIRULEDB ruleDB = (interop.fmcfgdb.IGFIRULEDB)(db);
                EnumLANDETRORules rules = ruleDB.EnumRules("", "lines");
                if (rules == null)
                    throw new Exception("GetConfiguredLineNumbers: could not get enumeration object for database.");
                do
                {
                    uint nrEntriesRead = 0;
                    GFIRULE landetroRule = null;
                    rules.Next(1, out landetroRule, ref nrEntriesRead);
                    if (landetroRule == null)
                        break;
                    else
                    {
                        IGFIRULE rule = landetroRule;
                        int lineNumber = (int)rule.GetValue("Lines_LineConfig_linenum");
                        configuredLines.Add(lineNumber);
                    }

                } while (true);

            }
            finally
            {
                if (db != null)
                    db.Close();
            }


            return configuredLines;
        }
        #endregion

        #region License Methods
        /// <summary>
        /// Gets the license key.
        /// </summary>
        /// <returns></returns>
        public static string GetLicenseKey()
        {
            IGFIDB db = null;
            try
            {
                db = OpenDBRules();
                IDorneNix rules = (interop.fmcfgdb.IDorneNix)(db);
                return rules.GetValue("IFM_Reg_Key");
            }
            finally
            {
                if (db != null)
                    db.Close();
            }
        }
        #endregion
        /// <summary>
        /// Gets the firebird meta connection.
        /// </summary>
        /// <returns></returns>
        public static IConnectionString GetFirebirdMetaConnection()
        {
            FireBirdConnectionString fbConnString = new FireBirdConnectionString("LANDETRO", FMDirectory.ReportingFirebirdDatabase, "FIREBIRD_PASSWORD_PLACEHOLDER");
            return fbConnString;
        }

        /// <summary>
        /// Gets the user management connection.
        /// </summary>
        /// <returns></returns>
        public static IConnectionString GetUserManagementConnection()
        {
            FireBirdConnectionString fbConnString = new FireBirdConnectionString("LANDETRO", FMDirectory.UserManagementDatabase, "FIREBIRD_PASSWORD_PLACEHOLDER");
            return fbConnString;
        }

        #region Private methods
        /// <summary>
        /// Gets the cached GFIDB object or open a new one.
        /// </summary>
        /// <returns></returns>
        private static IGFIDB getCachedDBRules()
        {
            if (_cachedDBRules == null)
                _cachedDBRules = OpenDBRules();
            return _cachedDBRules;
        }

        /// <summary>
        /// Opens the database rules for FM.
        /// In order to re-use this method allways from the inside of the class, call <see cref='getCachedDBRules'/>
        /// </summary>
        /// <returns></returns>
        private static IGFIDB OpenDBRules()
        {
            IGFIDB db = (IGFIDB)Activator.CreateInstance(Type.GetType("ConfigStore.StandIn.ConfigurationStore, ConfigStore.StandIn", true));
            db.Open(0, "");
            return db;
        } 
        #endregion
    }
}
