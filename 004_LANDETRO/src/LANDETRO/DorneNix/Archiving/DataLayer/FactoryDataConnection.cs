using LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using System;
using LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections.DataStores;

namespace LANDETRO.DorneNix.Archiving.DataLayer
{
    public static class FactoryDataConnection
    {
        /// <summary>
        /// Returns a DataDestination Type connector
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static IDataDestination GetDataDestination(IConnectionString conn)
        {
            // Unknown types return null rather than throwing, so callers must check the result.
            switch (conn.DataStoreType)
            {
                case EnumDataStoreType.XML:
                    return new XMLStoreConnection((LANDETRO.DorneNix.Common.ConnectionStrings.XMLConnectionString)conn);
                // Firebird and SQL Server stores serve both as destination and as source through
                // the shared GetArchiveStore.
                case EnumDataStoreType.FireBird:
                case EnumDataStoreType.MSSQL:
                    return GetArchiveStore(conn);
                // The constructor connects and performs the handshake, so this call can throw on
                // network or configuration errors.
                case EnumDataStoreType.MArc:
                    return new MarcArchiveConnection(conn.ConnectionString);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns a DataSource Type connector
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static IDataSource GetDataSource(IConnectionString conn)
        {
            switch (conn.DataStoreType)
            {
                // The legacy Access store is only a source; GetDataDestination returns null for
                // it.
                case EnumDataStoreType.MSAccess:
                    return new AccessLegacyConnector(conn.ConnectionString);
                case EnumDataStoreType.FireBird:
                case EnumDataStoreType.MSSQL:
                    return GetArchiveStore(conn);
                default:
                    return null;
            }
        }

        public static IArchiveConnection GetArchiveStore(IConnectionString conn)
        {
            switch (conn.DataStoreType)
            {
                case EnumDataStoreType.FireBird:
                    // The Firebird connector also needs the URI from the connection string object,
                    // not only the string itself.
                    return new FirebirdArchiveConnection(conn.ConnectionString, conn.URI);
                case EnumDataStoreType.MSSQL:
                    return new MSSQLArchiveConnection(conn.ConnectionString);
                default:
                    return null;
            }
        }

        /// <summary>
        /// innerArchiveException carries an error from the archiving connection out to the caller.
        /// </summary>
        public static IDataDestination GetFBDuelConnector(IConnectionString connReporting, IConnectionString connArchiving, out Exception innerArchiveException)
        {
            return new SpecialFBConnection(connReporting, connArchiving, out innerArchiveException);
        }

        /// <summary>
        /// Only Firebird and SQL Server stores can be created; every other type returns false.
        /// </summary>
        public static bool CreateStore(EnumDataStoreType databaseType, string connectionString)
        {
            bool retVal = false;

            switch (databaseType)
            {
                case EnumDataStoreType.FireBird:
                    {
                        retVal = FirebirdArchiveConnection.CreateDatabase(connectionString);
                        break;
                    }

                case EnumDataStoreType.MSSQL:
                    {
                        retVal = MSSQLArchiveConnection.CreateDatabase(connectionString);
                        break;
                    }

                default:
                    {
                        retVal = false;
                        break;
                    }
            }

            return retVal;
        }
    }
}
