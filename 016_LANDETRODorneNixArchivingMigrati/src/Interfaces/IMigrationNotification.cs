using LANDETRO.DorneNix.Archiving.DataLayer.Common;
namespace LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces
{
    /// <summary>
    /// The stage values are explicit, so the numbers stay stable if entries are reordered.
    /// </summary>
    public enum EnumMigrationStages
    {
        Connecting = 0,
        CalculatingSize = 1,
        HasingSource = 2,
        Migration = 3,
        ValidatingSchema = 4,
        UpgradingSchema = 5,
        HandlingDuplicateID = 6,
    }

    /// <summary>
    /// Implemented by calling entity to enable granualar feedback during the control of many migrations.
    /// </summary> 
    public interface IMigrationNotification
    {
        /// <summary>
        /// Counters a caller fills in to follow one migration's progress; the times and counts are
        /// longs with no unit fixed by this contract.
        /// </summary>
        long TotalBaseRecords
        {
            get;
            set;
        }

        long TotalAttachmentRecords
        {
            get;
            set;
        }

        long RemainingBaseRecords
        {
            get;
            set;
        }

        long BaseFailures
        {
            get;
            set;
        }

        long AttachmentFailures
        {
            get; 
            set;
        }

        long AveragePassTime
        {
            get;
            set;
        }

        /// <summary>
        /// Estimated time left.
        /// </summary>
        long EstmatedTimeLeft
        {
            get;
            set;
        }

        long TotalTime
        {
            get;
            set;
        }

        /// <summary>
        /// A flag shared between caller and migrator; how it is honoured is up to the
        /// implementation.
        /// </summary>
        bool MigrationCancelled
        {
            get;
            set;
        }

        string MigrationCache
        {
            get;
            set;
        }

        EnumMigrationStages Stage
        {
            get;
            set;
        }
    }
}
