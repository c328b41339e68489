namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Page and fax counts for one group of faxes; the two totals are computed on each read from
    /// the inbound and outbound counts, so they are never stored.
    /// </summary>
    public class FaxTrafficSummary
    {
        public int TotalInboundFaxes { get; set; }
        public int TotalOutboundFaxes { get; set; }
        public int TotalFaxes
        {
            get { return TotalInboundFaxes + TotalOutboundFaxes; }
        }
        public int TotalInboundFaxPages { get; set; }
        public int TotalOutboundFaxPages { get; set; }
        public int TotalFaxPages
        {
            get { return TotalInboundFaxPages + TotalOutboundFaxPages; }
        }
    }
}
