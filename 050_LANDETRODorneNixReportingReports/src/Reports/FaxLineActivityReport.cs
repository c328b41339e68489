using DevExpress.XtraReports.UI;
using LANDETRO.DorneNix.Reporting.Reports.DataSource;

namespace LANDETRO.DorneNix.Reporting.Reports
{
    /// <summary>
    /// The fax line usage report: inbound and outbound faxes per period of the report's date range.
    /// </summary>
    public class FaxLineActivityReport : XtraReport
    {
        public FaxLineActivityReport(FaxLineActivityReportDataSource dataSource)
        {
            DisplayName = "Fax line usage";
            DataSource = dataSource;
        }
    }
}
