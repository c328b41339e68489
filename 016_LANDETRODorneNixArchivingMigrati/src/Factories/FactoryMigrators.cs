using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;
using LANDETRO.DorneNix.Archiving.Migration.Core;

namespace LANDETRO.DorneNix.Archiving.Migration.Core.Factories
{
    /// <summary>
    /// Hides the concrete migrator type from callers, who see only IMigrator.
    /// </summary>
    public static class FactoryMigrators
    {
        /// <summary>
        /// Validation is enabled unless sp_skipValidation is passed as true.
        /// </summary>
        public static IMigrator Construct_ArchiveMigrator(IConnectionString strSource, IConnectionString strDestination, bool sp_OLDConnector, bool sp_skipValidation=false)
        {
            return new MigrationMaster(strSource, strDestination, sp_OLDConnector, sp_skipValidation);
        }
    }
}
