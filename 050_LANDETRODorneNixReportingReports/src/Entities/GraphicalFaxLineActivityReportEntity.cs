using System.Collections.Generic;

namespace LANDETRO.DorneNix.Reporting.Reports.Entities
{
    /// <summary>
    /// One line's fax counts per report period, one chart series of the graphical line usage report.
    /// </summary>
    public class GraphicalFaxLineActivityReportEntity
    {
        public int Line { get; set; }
        public IList<FaxLineActivityReportEntity> Activities { get; set; }
    }
}
