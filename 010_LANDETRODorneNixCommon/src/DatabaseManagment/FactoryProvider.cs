using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;

namespace LANDETRO.DorneNix.Common.DatabaseManagment
{
    /// <summary>
    /// Builds the concrete schema provider for a store. Each call returns a new instance with its
    /// own schema cache.
    /// </summary>
    public class FactoryProvider
    {
        public static ISchemaProvider GetSQLSchemaProvider(string id, string versionTableName, IConnectionString store, ILogger logger)
        {
            return new SQLSchemaProvider(id, versionTableName, store, logger);
        }

        public static ISchemaProvider GetFirebirdSchemaProvider(string id, string versionTableName, IConnectionString store, ILogger logger)
        {
            return new FirebirdSchemaProvider(id, versionTableName, store, logger);
        }
    }
}
