using DevExpress.XtraReports.UI;
using LANDETRO.DorneNix.Reporting.Reports.DataSource;

namespace LANDETRO.DorneNix.Reporting.Reports
{
    /// <summary>
    /// The graphical line usage report: each line's inbound and outbound faxes per period, one series per
    /// line.
    /// </summary>
    public class GraphicalFaxLineUsageReport : XtraReport
    {
        public GraphicalFaxLineUsageReport(GraphicalFaxLineReportDataSource dataSource)
        {
            DisplayName = "Graphical line usage";
            DataSource = dataSource;
        }
    }
}
