using System;
using LANDETRO.DorneNix.Common.ConnectionStrings;

namespace LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces
{
    /// <summary>
    /// Enumeration for the 2 type of upgrade to be done on a database
    /// </summary>
    public enum EnumUpgradeSchema
    {
        /// <summary>
        /// Members are implicitly 0 and 1, so reordering them changes their values.
        /// </summary>
        HandlingDuplicateIDs,
        UpgradingSchema,
    }

    /// <summary>
    /// Base interface for all BLOBStore and MetaData store
    /// </summary>
    public interface IDataStore:IDisposable
    {
        /// <summary>
        /// Gets the type of the underlying storage.
        /// </summary>
        /// <value>
        /// The type of the underlying storage.
        /// </value>
        EnumDataStoreType GetUnderlyingStorageType {get;}
    }
}
