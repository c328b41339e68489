namespace LANDETRO.DorneNix.Archiving.Migration.Core
{
    //
    // Summary:
    //     An enumeration of the errors that can occur during a migration.
    public enum MigrationErrors
    {
        /// <summary>
        /// 0
        /// </summary> 
        GenericError,
        /// <summary>
        /// 1
        /// </summary> 
        InvalidSchema,
        /// <summary>
        /// 2
        /// </summary> 
        NoRecords,
        /// <summary>
        /// 3
        /// </summary> 
        DuplicateID,
        /// <summary>
        /// 4
        /// </summary> 
        InvalidConnectionString,
        /// <summary>
        /// 5
        /// </summary> 
        InvalidSourceType,
        /// <summary>
        /// 6
        /// </summary> 
        InvalidDestinationType,
        /// <summary>
        /// 7
        /// </summary> 
        InvalidSourceConnection,
        /// <summary>
        /// 8
        /// </summary> 
        InvalidDestinationConnection,
        /// <summary>
        /// 9
        /// </summary> 
        FailedHASHCalculation,
        /// <summary>
        /// 10
        /// </summary> 
        CreateCacheFailed,
        /// <summary>
        /// 12
        /// </summary> 
        OK = 12,
        /// <summary>
        /// 11
        /// </summary> 
        MigrationCancelled = 11,
        /// <summary>
        /// 13
        /// </summary>
        FirebirdNoSpace = 13
    }
}
