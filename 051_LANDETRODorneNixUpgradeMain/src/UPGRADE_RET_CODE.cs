namespace LANDETRO.DorneNix.Upgrade.Main
{
    /// <summary>
    /// The exit codes of the upgrade step, returned by Main as the process exit code.
    /// </summary>
    public enum UPGRADE_RET_CODE
    {
        /// <summary>
        /// The upgrade ran and reported success (0, as any successful process).
        /// </summary>
        SUCCESS = 0,

        /// <summary>
        /// The upgrader ran and reported failure.
        /// </summary>
        INTERNAL_ERROR = 1,

        /// <summary>
        /// No upgrade name was given, or the name is not one of the supported upgrades.
        /// </summary>
        INVALID_ARGUMENTS = 2,
    }
}
