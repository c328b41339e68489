namespace LANDETRO.DorneNix.Reporting.Reports
{
    /// <summary>
    /// Day is pinned at zero; the other values follow in order, so inserting a member shifts them.
    /// </summary>
    public enum Period
    {
        Day = 0,
        Week,
        Month,
        Year
    }
}
