namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Fax filters use 0 to 7, and text message filters start at 20, so the two ranges never
    /// overlap.
    /// </summary>
    public enum FaxFilterType
    {
        None = -1,
        DateFrom = 0,
        DateTo = 1,
        HostName = 2,
        BillingCode = 3,
        Line = 4,
        StatusCode = 5,
        UserEmail = 6,
        Direction = 7,
    }
}
