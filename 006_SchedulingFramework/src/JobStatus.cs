namespace SchedulingFramework
{
    /// <summary>
    /// Running only while Job.Run executes its triggers.
    /// </summary>
    public enum JobStatus
    {
        Running,
        Idle
    }
}
