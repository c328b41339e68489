namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Success and failure traffic summaries; either one may be null until it is set.
    /// </summary>
    public class FaxActivitySummary
    {
        public FaxTrafficSummary Success { get; set; }
        public FaxTrafficSummary Failed { get; set; }
    }
}
