using DevExpress.XtraReports.UI;
using LANDETRO.DorneNix.Reporting.Reports.DataSource;

namespace LANDETRO.DorneNix.Reporting.Reports
{
    /// <summary>
    /// The fax usage report: the success and failure summary and the traffic by day, week or user that its
    /// data source holds.
    /// </summary>
    public class FaxUsageReport : XtraReport
    {
        public FaxUsageReport(FaxUsageReportDataSource dataSource)
        {
            DisplayName = "Fax usage";
            DataSource = dataSource;
        }
    }
}
