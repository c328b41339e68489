namespace LANDETRO.DorneNix.Upgrade.Plugins.Archiving
{
    using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;

    /// <summary>
    /// Migration Tracker
    /// </summary>
    public class MigrationTracker : IMigrationNotification
    {
        /// <summary>
        /// Gets or sets the number of attachment failures.
        /// </summary>
        /// <value>The number of attachment failures.</value>
        public long AttachmentFailures { get; set; }

        /// <summary>
        /// Gets or sets the average time of the pass.
        /// </summary>
        /// <value>The average time of the pass.</value>
        public long AveragePassTime { get; set; }

        /// <summary>
        /// Gets or sets the number of base failures.
        /// </summary>
        /// <value>The number of base failures.</value>
        public long BaseFailures { get; set; }

        /// <summary>
        /// Gets or sets the estimated time left.
        /// </summary>
        /// <value>The estimated time left.</value>
        public long EstmatedTimeLeft { get; set; }

        /// <summary>
        /// Gets a value indicating whether [migration cancelled].
        /// </summary>
        /// <value><c>true</c> if [migration cancelled]; otherwise, <c>false</c>.</value>
        public bool MigrationCancelled { get; set; }

        /// <summary>
        /// Gets or sets the remaining number of base records.
        /// </summary>
        /// <value>The remaining number of base records.</value>
        public long RemainingBaseRecords { get; set; }

        /// <summary>
        /// Gets a value indicating the current stage of the engine. 
        /// </summary>
        /// <value>The stage.</value>
        public EnumMigrationStages Stage { get; set; }

        /// <summary>
        /// Gets or sets the total number of attachment records.
        /// </summary>
        /// <value>The total number of attachment records.</value>
        public long TotalAttachmentRecords { get; set; }

        /// <summary>
        /// Gets or sets the total number of base records.
        /// </summary>
        /// <value>The total number of base records.</value>
        public long TotalBaseRecords { get; set; }

        /// <summary>
        /// Gets or sets the total time.
        /// </summary>
        /// <value>The total time.</value>
        public long TotalTime { get; set; }

        /// <summary>
        /// Gets or sets the migration cache.
        /// </summary>
        /// <value>The migration cache.</value>
        public string MigrationCache { get; set; }
    }
}
