using DevExpress.XtraReports.UI;
using LANDETRO.DorneNix.Reporting.Reports.DataSource;

namespace LANDETRO.DorneNix.Reporting.Reports
{
    /// <summary>
    /// The fax status report: sent and failed faxes by day, week, user or line.
    /// </summary>
    public class FaxStatusReport : XtraReport
    {
        public FaxStatusReport(FaxStatusReportDataSource dataSource)
        {
            DisplayName = "Fax status";
            DataSource = dataSource;
        }
    }
}
