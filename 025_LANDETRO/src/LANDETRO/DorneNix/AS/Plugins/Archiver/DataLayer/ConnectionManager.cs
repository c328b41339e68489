using System;
using System.Collections.Generic;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;
using LANDETRO.DorneNix.Common;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver.DataLayer
{
    /// <summary>
    /// This class owns all Connection instances. Other code reads Connections and should lock on
    /// the list while a reload is replacing it.
    /// </summary>
    class ConnectionManager : IConnectionManager, IDisposable
    {

        #region Variables

        private bool _disposedValue = false;

        #endregion

        #region Properties

        public List<IConnection> Connections { get; private set; }

        #endregion

        #region Constructors / Destructors

        public ConnectionManager() {
            Connections = new List<IConnection>();

            // This throws only when the configuration cannot be read. Connections that fail to
            // connect are still added, so an empty or all-disconnected list is allowed.
            if (!ReloadConnections()) {
                throw new Exception("ConnectionManager: failed to connect to configured datastores.");
            }

            if (Connections.Count <= 0) {
                Logger.Connection.Warn("ConnectionManager: no valid connections found.");
            }

        }

        #endregion

        #region Member functions

        // Reload all connection strings, creating a connection to each in the process.
        public bool ReloadConnections() {
            Logger.Connection.Info("ConnectionManager::ReloadConnections >>>> [IN]");

            List<Connection> list = new List<Connection>();

            List<IConnectionString> connstr = new List<IConnectionString>();
            try
            {
                // populate the connection string list from the configuration
                connstr.AddRange(DorneNixConfiguration.GetArchiveConnections(false, true));
            }
            catch (Exception e)
            {
                Logger.Connection.Error("ConnectionManager::ReloadConnectionStrings::Exception: failed to load connection settings: ", e);
                return false;
            }

            bool nonmetaonly = false;
            Connection conn;
            foreach (IConnectionString str in connstr) {

                // Each connection is connected before it is stored, and failed ones are kept so
                // that Reconnect can retry them later.
                conn = new Connection(Logger.Connection, str);
                conn.Connect();


                // Only Firebird or SQL archives count as full stores. If the configuration has
                // only Now stores or nothing at all, the meta-only Firebird connection below is
                // added so that search and reports still work.
                if (nonmetaonly == false &&
                    (str.DataStoreType == EnumDataStoreType.FireBird || str.DataStoreType == EnumDataStoreType.MSSQL))
                {
                    nonmetaonly = true;
                }

                list.Add(conn);

            }

            // force at least 1 connect with meta only, this is used for ONLY searching/report functionality
            if (!nonmetaonly)
            {
                conn = new Connection(Logger.Connection, LANDETRO.DorneNix.Common.DorneNixConfiguration.GetFirebirdMetaConnection(), true);
                conn.Connect();
                list.Add(conn);
            }


            // lock the connections availability to the rest of the archiver
            lock (Connections)
            {

                // delete the original connections
                DestoryConnections();

                // display the remaining connections
                foreach (Connection conn2 in list) {

                    if (conn2.isConnected) {

                        Logger.Connection.InfoFormat(
                            "ConnectionManager: valid connection. [{0}] [Reporting: {1}] [Archiving: {2}]",
                            conn2.Destination.GetUnderlyingStorageType,
                            conn2.Reporting,
                            conn2.Archiving
                        );
                    }
                }

                // add them all into the connection manager
                Connections.AddRange(list);
            }

            Logger.Connection.Info("ConnectionManager::ReloadConnections <<<< [OUT]");

            return true;
        }


        /// <summary>
        /// Failures are logged and skipped, so one bad connection doesn't stop the rest from
        /// disconnecting.
        /// </summary>
        public void DestoryConnections() {

            foreach (IConnection conn in Connections) {
                try {
                    if (conn != null) {
                        conn.Disconnect();
                    }
                }
                catch (Exception e) {
                    Logger.Connection.Warn("ConnectionManager::DestroyConnection::Exception: ", e);
                }
            }

            Connections.Clear();
        }


        /// <summary>
        /// Each connection reconnects in place. A failure only logs and moves on to the next one.
        /// </summary>
        public void Reconnect()
        {
            Logger.Connection.Info("================ re-connecting ================ ");

            foreach (IConnection conn in Connections)
            {
                try
                {
                    if (conn != null)
                    {
                        conn.Disconnect();
                        conn.Connect();
                    }
                }
                catch (Exception e)
                {
                    Logger.Connection.Error("ConnectionManager::Reconnect::Exception: ", e);
                }
            }

            Logger.Connection.Info("================================================ ");
        }

        #endregion

        #region IDisposable members

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
            {
                if (!this._disposedValue)
                {
                    if (disposing)
                    {
                        DestoryConnections();
                    }

                    this._disposedValue = true;
                }
            }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

    }
}
