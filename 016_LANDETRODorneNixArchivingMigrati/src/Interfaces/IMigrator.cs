using System;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;

namespace LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces
{
    /// <summary>
    /// Contract  for specific migrations (detailed view of migration)
    /// </summary>
    public interface IMigrator : IDisposable
    {
        /// <summary>
        /// Migrates a single source table and reports progress through the given notification
        /// object.
        /// </summary>
        void Start(EnumSourceTables table, IMigrationNotification notificationInterface);
        /// <summary>
        /// Requests that a running Start stop.
        /// </summary>
        void Stop();

    }
}
