namespace SchedulingFramework
{
    /// <summary>
    /// None has no period, so a recurring calculation never advances for it.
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
