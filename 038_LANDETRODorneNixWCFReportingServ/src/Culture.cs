namespace LANDETRO.DorneNix.WCF.Reporting.ServiceObjects
{
    /// <summary>
    /// Caller's culture and time zone, sent with each report request so output matches the client's
    /// locale.
    /// </summary>
    public class Culture
    {
        public int UtcOffset { get; set; }
        public int CultureID { get; set; }
        public int UICultureID { get; set; }
    }
}
