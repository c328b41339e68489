namespace LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces
{
    /// <summary>
    /// This interface is used to notify periodically the status of the upgrade and information about it.
    /// </summary>
    public interface IUpgradeNotification
    {
        /// <summary>This is the original schema version of the database.</summary>
        int OriginalSchemaVersion {get;set;}

        /// <summary>This is the schema version we are upgrading to.</summary>
        int UpgradingToSchemaVersion { get; set; }

        /// <summary>This is the number of upgrades we need to upgrade from and too.</summary>
        int TotalNumberOfUpgradesNeeded { get; set; }

        /// <summary>This is the total number of steps in the current upgrade process.</summary>
        int TotalSteps { get; set; }

        /// <summary>This is the current steps in the process.</summary>
        int CurrentStep { get; set; }

        /// <summary>Set to true if the operation must be cancelled.</summary>
        bool UpgradeCancelled { get; set; }

        /// <summary>This is the current Upgrade stage being executed.</summary>
        EnumUpgradeSchema UpgradeStage { get; set; }

        /// <summary>This is the number of failed items in the upgrade process.</summary>
        long NumberOfFailedItems { get; set; }

        /// <summary>This is the path to the fail log.</summary>
        string FailedUpgradePath { get; set; }

    }
}
