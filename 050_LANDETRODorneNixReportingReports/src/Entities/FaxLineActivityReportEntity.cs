namespace LANDETRO.DorneNix.Reporting.Reports.Entities
{
    /// <summary>
    /// Inbound and outbound fax counts of one report period (a day, week, month or year). Period is
    /// the text shown for it; PeriodKey orders the periods in calendar order.
    /// </summary>
    public class FaxLineActivityReportEntity
    {
        public long PeriodKey { get; set; }
        public string Period { get; set; }
        public int TotalInbound { get; set; }
        public int TotalOutbound { get; set; }
    }
}
