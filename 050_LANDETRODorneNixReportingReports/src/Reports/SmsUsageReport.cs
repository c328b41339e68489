using DevExpress.XtraReports.UI;
using LANDETRO.DorneNix.Reporting.Reports.DataSource;

namespace LANDETRO.DorneNix.Reporting.Reports
{
    /// <summary>
    /// The SMS usage report: inbound and outbound messages by day, week or user.
    /// </summary>
    public class SmsUsageReport : XtraReport
    {
        public SmsUsageReport(SMSUsageReportDataSource dataSource)
        {
            DisplayName = "SMS usage";
            DataSource = dataSource;
        }
    }
}
