using DevExpress.XtraReports.UI;
using LANDETRO.DorneNix.Reporting.Reports.DataSource;

namespace LANDETRO.DorneNix.Reporting.Reports
{
    /// <summary>
    /// The detailed line usage report: each line's summary and its traffic by day, week, user or status.
    /// </summary>
    public class DetailedFaxLineUsageReport : XtraReport
    {
        public DetailedFaxLineUsageReport(DetailedFaxLineReportDataSource dataSource)
        {
            DisplayName = "Detailed line usage";
            DataSource = dataSource;
        }
    }
}
