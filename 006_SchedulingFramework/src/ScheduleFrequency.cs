namespace SchedulingFramework
{
    /// <summary>
    /// None has no period, so it runs once, as Once does.
    /// </summary>
    public enum ScheduleFrequency
    {
        None,
        Once,
        Daily,
        Weekly,
        Monthly
    }
}
