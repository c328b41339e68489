namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Starts at 20 to stay apart from the fax filter values.
    /// </summary>
    public enum SMSFilterType
    {
		None = -1,
        DateFrom = 20,
        DateTo = 21,
        HostName = 22,
        StatusCode = 23
    }
}
