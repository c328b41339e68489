namespace SchedulingFramework
{
    /// <summary>
    /// Lifecycle states for a scheduler.
    /// </summary>
    public enum JobSchedulerStatus
    {
        Started,

        Running,

        Stopped
    }
}
