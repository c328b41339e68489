using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Reporting.Reports;
using LANDETRO.DorneNix.Reporting.Reports.DataSource;
using LANDETRO.DorneNix.Reporting.Reports.Filters;
using LANDETRO.DorneNix.Settings;
using LANDETRO.DorneNix.Utilities;
using DevExpress.XtraReports.UI; 
using ICSharpCode.SharpZipLib.Zip;

namespace LANDETRO.DorneNix.Reporting.ReportGenerator
{
    public class Report
    {
        #region Members

        private IArchiveConnection connection;
        private ILogger _logger;

        #endregion

        #region Constructor

        public Report(IArchiveConnection archiveConnection)
        {
            // A missing logger is treated as fatal, since every later step logs through it.
            const string loggerName = "Reporting.ReportGenerator";
            _logger = LogManager.GetLogger(loggerName);
            if (_logger == null)
            {
                throw new NullReferenceException(string.Format("Failed to initialize logger {0}", loggerName));
            }

            // The connection is stored without a null check; a null one fails at the first query.
            connection = archiveConnection;
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Generates a report using a set on parameters and returns the exported file bytes
        /// </summary>
        /// <param name="reportID">ID of the report to generate</param>
        /// <param name="reportName">Report Name</param>
        /// <param name="reportType">Type of report</param>
        /// <param name="exportFormat">Export format (pdf, xls, csv or compressed csv)</param>
        /// <param name="periodDates">Period to create report for (from & to dates)</param>
        /// <param name="reportFilters">a list of filters</param>
        /// <param name="utcOffset">Server UTC offset</param>
        /// <returns>An array of bytes representing the exported file of the report</returns>
        public byte[] Generate(Guid reportID, string reportName, ReportType reportType, ReportExportFormat exportFormat, DateRange periodDates,
            IList<ReportFilter> reportFilters, int utcOffset)
        {
            _logger.Info("Report ID '{0}'. Generate report", reportID);

            // Both fax and SMS criteria and filters are built for every request, even though each
            // report uses only one family; a bad value in either set fails the whole call.
            IDictionary<FaxFilterType, Object> faxCriteria = BuildFaxFilters(periodDates, reportFilters);
            FaxActivityReportFilter faxReportFilter = GetFaxReportFilter(faxCriteria, utcOffset);

            IDictionary<SMSFilterType, Object> smsCriteria = BuildSMSFilters(periodDates, reportFilters);
            SMSActivityReportFilter smsReportFilter = GetSMSReportFilter(smsCriteria, utcOffset);

            XtraReport xtraReport = null;

            // Report types not listed fall through to a null result instead of an error.
            switch (reportType)
            {
                case ReportType.FaxUsage:
                    xtraReport = GenerateFaxUsage(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.DailyFaxUsage:
                    xtraReport = GenerateFaxUsageGroupByDay(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.WeeklyFaxUsage:
                    xtraReport = GenerateFaxUsageGroupByWeek(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.UserFaxUsage:
                    xtraReport = GenerateFaxUsageGroupByUser(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.FaxLineUsage:
                    xtraReport = GenerateFaxLineUsage(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.SmsUsage:
                    xtraReport = GenerateSMSUsage(smsCriteria, smsReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.DailySmsUsage:
                    xtraReport = GenerateSMSUsageGroupByDay(smsCriteria, smsReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.WeeklySmsUsage:
                    xtraReport = GenerateSMSUsageGroupByWeek(smsCriteria, smsReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.UserSmsUsage:
                    xtraReport = GenerateSMSUsageGroupByUser(smsCriteria, smsReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.FaxSMSArchive:
                    // Archive exports skip the XtraReport path and write CSV rows directly, so
                    // they only honour Csv and CompressedCsv.
                    IList<ArchiveExport> archiveData = GenerateArchiveData(faxCriteria, smsCriteria);
                    IDictionary<string, string> exportAllcolumns = Helper.GetAllExportColumns();
                    return ExportArchiveData(reportName, archiveData, exportAllcolumns, exportFormat);
                case ReportType.FaxArchive:
                    IList<ArchiveExport> faxArchiveData = GenerateFaxArchiveData(faxCriteria);
                    IDictionary<string, string> faxExportColumns = Helper.GetFaxExportColumns();
                    return ExportArchiveData(reportName, faxArchiveData, faxExportColumns, exportFormat);
                case ReportType.SMSArchive:
                    IList<ArchiveExport> smsArchiveData = GenerateSMSArchiveData(smsCriteria);
                    IDictionary<string, string> smsExportColumns = Helper.GetSMSExportColumns();
                    return ExportArchiveData(reportName, smsArchiveData, smsExportColumns, exportFormat);
                case ReportType.FaxStatus:
                    xtraReport = GenerateFaxStatus(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.FaxStatusGroupByDay:
                    xtraReport = GenerateFaxStatusGroupByDay(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.FaxStatusGroupByWeek:
                    xtraReport = GenerateFaxStatusGroupByWeek(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.FaxStatusGroupByUser:
                    xtraReport = GenerateFaxStatusGroupByUser(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.FaxStatusGroupByLine:
                    xtraReport = GenerateFaxStatusGroupByLine(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.DetailedLineUsage:
                    xtraReport = GenerateDetailedFaxLineUsage(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.DetailedLineUsageGroupByDay:
                    xtraReport = GenerateDetailedFaxLineUsageGroupByDay(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.DetailedLineUsageGroupByWeek:
                    xtraReport = GenerateDetailedFaxLineUsageGroupByWeek(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.DetailedLineUsageGroupByUser:
                    xtraReport = GenerateDetailedFaxLineUsageGroupByUser(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.DetailedLineUsageGroupByStatus:
                    xtraReport = GenerateDetailedFaxLineUsageGroupByStatus(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
                case ReportType.GraphicalLineUsage:
                    xtraReport = GenerateGraphicalFaxLineUsage(faxCriteria, faxReportFilter);
                    return ExportReport(xtraReport, exportFormat);
            }

            return null;
        }

        #endregion

        #region Private

        #region Report Generators

        #region Fax Reports Generators

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficSummary/GetFaxTrafficGroupByDay/GetFaxTrafficGroupByWeek/GetFaxTrafficGroupByUser 
        /// method and generates and returns a FaxUsage report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxUsage report</returns>
        private XtraReport GenerateFaxUsage(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            FaxActivitySummary faxActivityDetail = connection.GetFaxTrafficSummary(criteria);
            IList<DailyTrafficActivity> dailyFaxActivities = connection.GetFaxTrafficGroupByDay(criteria);
            IList<WeeklyTrafficActivity> weeklyFaxActivities = connection.GetFaxTrafficGroupByWeek(criteria);
            IList<UserTrafficActivity> userFaxActivities = connection.GetFaxTrafficGroupByUser(criteria);
            // Empty user names are replaced before the data source sees them so the grouping shows
            // a readable label instead of a blank.
            userFaxActivities = ReplaceFaxActivitiesUnknownUsers(userFaxActivities);
            FaxUsageReportDataSource dataSource = new FaxUsageReportDataSource(reportFilter, faxActivityDetail, dailyFaxActivities, weeklyFaxActivities, userFaxActivities);
            return new FaxUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficSummary and GetFaxTrafficGroupByDay and generates and returns a FaxUsage report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxUsageGroupByDay report</returns>
        private XtraReport GenerateFaxUsageGroupByDay(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            FaxActivitySummary faxActivityDetail = connection.GetFaxTrafficSummary(criteria);
            IList<DailyTrafficActivity> dailyFaxActivities = connection.GetFaxTrafficGroupByDay(criteria);
            FaxUsageReportDataSource dataSource = new FaxUsageReportDataSource(reportFilter, faxActivityDetail, dailyFaxActivities);
            return new FaxUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficSummary and GetFaxTrafficGroupByWeek and generates and returns a FaxUsage report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxUsageGroupByWeek report</returns>
        private XtraReport GenerateFaxUsageGroupByWeek(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            FaxActivitySummary faxActivityDetail = connection.GetFaxTrafficSummary(criteria);
            IList<WeeklyTrafficActivity> weeklyFaxActivities = connection.GetFaxTrafficGroupByWeek(criteria);
            FaxUsageReportDataSource dataSource = new FaxUsageReportDataSource(reportFilter, faxActivityDetail, weeklyFaxActivities);
            return new FaxUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficSummary and GetFaxTrafficGroupByUser and generates and returns a FaxUsage report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxUsageGroupByUser report</returns>
        private XtraReport GenerateFaxUsageGroupByUser(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            FaxActivitySummary faxActivityDetail = connection.GetFaxTrafficSummary(criteria);
            IList<UserTrafficActivity> userFaxActivities = connection.GetFaxTrafficGroupByUser(criteria);
            userFaxActivities = ReplaceFaxActivitiesUnknownUsers(userFaxActivities);
            FaxUsageReportDataSource dataSource = new FaxUsageReportDataSource(reportFilter, faxActivityDetail, userFaxActivities);
            return new FaxUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficGroupByDay and generates and returns a FaxLineActivityReport report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxLineActivityReport report</returns>
        private XtraReport GenerateFaxLineUsage(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<DailyTrafficActivity> dailyFaxActivities = connection.GetFaxTrafficGroupByDay(criteria);
            FaxLineActivityReportDataSource dataSource = new FaxLineActivityReportDataSource(reportFilter, dailyFaxActivities);
            return new FaxLineActivityReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficGroupByLineSummary/GetFaxTrafficGroupByLineAndDay/GetFaxTrafficGroupByLineAndWeek/GetFaxTrafficGroupByLineAndUser/GetFaxTrafficGroupByLineAndStatus and generates and returns a DetailedFaxLineUsageReport report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing DetailedFaxLineUsage report</returns>
        private XtraReport GenerateDetailedFaxLineUsage(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<LineTrafficActivitySummary> faxLineActivitiesSummary = connection.GetFaxTrafficGroupByLineSummary(criteria);
            IList<LineAndDayTrafficActivity> dailyLineFaxActivities = connection.GetFaxTrafficGroupByLineAndDay(criteria);
            IList<LineAndWeekTrafficActivity> weeklyLineFaxActivities = connection.GetFaxTrafficGroupByLineAndWeek(criteria);
            IList<LineAndUserTrafficActivity> userFaxActivities = connection.GetFaxTrafficGroupByLineAndUser(criteria);
            IList<LineAndStatusTrafficActivity> statusFaxActivities = connection.GetFaxTrafficGroupByLineAndStatus(criteria);
            userFaxActivities = ReplaceFaxActivitiesUnknownUsers(userFaxActivities);
            DetailedFaxLineReportDataSource dataSource = new DetailedFaxLineReportDataSource(reportFilter, faxLineActivitiesSummary, dailyLineFaxActivities, weeklyLineFaxActivities, userFaxActivities, statusFaxActivities);
            return new DetailedFaxLineUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficGroupByLineSummary and GetFaxTrafficGroupByLineAndDay and generates and returns a DetailedFaxLineUsageReport report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing DetailedFaxLineUsageGroupByDay report</returns>
        private XtraReport GenerateDetailedFaxLineUsageGroupByDay(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<LineTrafficActivitySummary> faxLineActivitiesSummary = connection.GetFaxTrafficGroupByLineSummary(criteria);
            IList<LineAndDayTrafficActivity> dailyLineFaxActivities = connection.GetFaxTrafficGroupByLineAndDay(criteria);
            DetailedFaxLineReportDataSource dataSource = new DetailedFaxLineReportDataSource(reportFilter, faxLineActivitiesSummary, dailyLineFaxActivities);
            return new DetailedFaxLineUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficGroupByLineSummary and GetFaxTrafficGroupByLineAndWeek and generates and returns a DetailedFaxLineUsageReport report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing DetailedFaxLineUsageGroupByWeek report</returns>
        private XtraReport GenerateDetailedFaxLineUsageGroupByWeek(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<LineTrafficActivitySummary> faxLineActivitiesSummary = connection.GetFaxTrafficGroupByLineSummary(criteria);
            IList<LineAndWeekTrafficActivity> weeklyLineFaxActivities = connection.GetFaxTrafficGroupByLineAndWeek(criteria);
            DetailedFaxLineReportDataSource dataSource = new DetailedFaxLineReportDataSource(reportFilter, faxLineActivitiesSummary, weeklyLineFaxActivities);
            return new DetailedFaxLineUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficGroupByLineSummary and GetFaxTrafficGroupByLineAndUser and generates and returns a DetailedFaxLineUsageReport report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing DetailedFaxLineUsageGroupByUser report</returns>
        private XtraReport GenerateDetailedFaxLineUsageGroupByUser(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<LineTrafficActivitySummary> faxLineActivitiesSummary = connection.GetFaxTrafficGroupByLineSummary(criteria);
            IList<LineAndUserTrafficActivity> userFaxActivities = connection.GetFaxTrafficGroupByLineAndUser(criteria);
            userFaxActivities = ReplaceFaxActivitiesUnknownUsers(userFaxActivities);
            DetailedFaxLineReportDataSource dataSource = new DetailedFaxLineReportDataSource(reportFilter, faxLineActivitiesSummary, userFaxActivities);
            return new DetailedFaxLineUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficGroupByLineSummary and GetFaxTrafficGroupByLineAndStatus and generates and returns a DetailedFaxLineUsageReport report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing DetailedFaxLineUsageGroupByStatus report</returns>
        private XtraReport GenerateDetailedFaxLineUsageGroupByStatus(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<LineTrafficActivitySummary> faxLineActivitiesSummary = connection.GetFaxTrafficGroupByLineSummary(criteria);
            IList<LineAndStatusTrafficActivity> statusFaxActivities = connection.GetFaxTrafficGroupByLineAndStatus(criteria);
            DetailedFaxLineReportDataSource dataSource = new DetailedFaxLineReportDataSource(reportFilter, faxLineActivitiesSummary, statusFaxActivities);
            return new DetailedFaxLineUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxTrafficGroupByLineSummary and GetFaxTrafficGroupByLineAndDay, adds the configured lines without activity and generates and returns a GraphicalFaxLineUsage report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing GraphicalFaxLineUsage report</returns>
        private XtraReport GenerateGraphicalFaxLineUsage(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<LineTrafficActivitySummary> faxLineActivitiesSummary = connection.GetFaxTrafficGroupByLineSummary(criteria);
            IList<int> configuredLines = DorneNixConfiguration.GetConfiguredLineNumbers();
            // Padding mutates the list returned by the connection, so that list must accept Add;
            // the daily data fetched afterwards gets no padding.
            foreach (int line in configuredLines)
            {
                // Configured lines with no archived traffic get a zero row so the chart still
                // shows them; lines already present are left as returned.
                if (faxLineActivitiesSummary.Where(x => x.Line == line).Count() == 0)
                {
                    // A line filter narrows the padding to that one line, so a filtered report
                    // never gains rows for other lines; the compare is by string because the
                    // filter value is stored as an untyped object.
                    if (criteria.ContainsKey(FaxFilterType.Line) && criteria[FaxFilterType.Line].ToString() != line.ToString()) continue;
                    // Padded rows are appended after the archived rows, so their order in the list
                    // follows the configuration, not the query.
                    faxLineActivitiesSummary.Add(new LineTrafficActivitySummary() { Line = line, TotalInbound = 0, TotalOutbound = 0 });
                }
            }

            IList<LineAndDayTrafficActivity> dailyFaxActivities = connection.GetFaxTrafficGroupByLineAndDay(criteria);
            GraphicalFaxLineReportDataSource dataSource = new GraphicalFaxLineReportDataSource(reportFilter, faxLineActivitiesSummary, dailyFaxActivities);
            return new GraphicalFaxLineUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxStatusGroupByDay/GetFaxStatusGroupByWeek/GetFaxStatusGroupByUser/GetFaxStatusGroupByLine and generates and returns a FaxStatus report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxStatus report</returns>
        private XtraReport GenerateFaxStatus(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<DailyStatusActivity> dailyFaxActivities = connection.GetFaxStatusGroupByDay(criteria);
            IList<WeeklyStatusActivity> weeklyFaxActivities = connection.GetFaxStatusGroupByWeek(criteria);
            IList<UserStatusActivity> userFaxActivities = connection.GetFaxStatusGroupByUser(criteria);
            IList<LineStatusActivity> lineFaxActivities = connection.GetFaxStatusGroupByLine(criteria);
            // Only the user grouping needs patching; the day, week and line lists carry no user
            // name to replace.
            userFaxActivities = ReplaceFaxActivitiesUnknownUsers(userFaxActivities);
            FaxStatusReportDataSource dataSource = new FaxStatusReportDataSource(reportFilter, dailyFaxActivities, weeklyFaxActivities, userFaxActivities, lineFaxActivities);
            return new FaxStatusReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxStatusGroupByDay and generates and returns a FaxStatusGroupByDay report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxStatusGroupByDay report</returns>
        private XtraReport GenerateFaxStatusGroupByDay(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<DailyStatusActivity> dailyFaxActivities = connection.GetFaxStatusGroupByDay(criteria);
            FaxStatusReportDataSource dataSource = new FaxStatusReportDataSource(reportFilter, dailyFaxActivities);
            return new FaxStatusReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxStatusGroupByWeek and generates and returns a FaxStatusGroupByWeek report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxStatusGroupByWeek report</returns>
        private XtraReport GenerateFaxStatusGroupByWeek(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<WeeklyStatusActivity> weeklyFaxActivities = connection.GetFaxStatusGroupByWeek(criteria);
            FaxStatusReportDataSource dataSource = new FaxStatusReportDataSource(reportFilter, weeklyFaxActivities);
            return new FaxStatusReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxStatusGroupByUser and generates and returns a FaxStatusGroupByUser report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxStatusGroupByUser report</returns>
        private XtraReport GenerateFaxStatusGroupByUser(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<UserStatusActivity> userFaxActivities = connection.GetFaxStatusGroupByUser(criteria);
            userFaxActivities = ReplaceFaxActivitiesUnknownUsers(userFaxActivities);
            FaxStatusReportDataSource dataSource = new FaxStatusReportDataSource(reportFilter, userFaxActivities);
            return new FaxStatusReport(dataSource);
        }

        /// <summary>
        /// Gets the fax data returned by method GetFaxStatusGroupByLine and generates and returns a FaxStatusGroupByLine report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing FaxStatusGroupByLine report</returns>
        private XtraReport GenerateFaxStatusGroupByLine(IDictionary<FaxFilterType, Object> criteria, FaxActivityReportFilter reportFilter)
        {
            IList<LineStatusActivity> lineFaxActivities = connection.GetFaxStatusGroupByLine(criteria);
            FaxStatusReportDataSource dataSource = new FaxStatusReportDataSource(reportFilter, lineFaxActivities);
            return new FaxStatusReport(dataSource);
        }

        #endregion

        #region SMS Reports Generators

        /// <summary>
        /// Gets the SMS data returned by method GetSMSTrafficGroupByDay/GetSMSTrafficGroupByWeek/GetSMSTrafficGroupByUser method and generates and returns a SMSUsage report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing SMSUsage report</returns>
        private XtraReport GenerateSMSUsage(IDictionary<SMSFilterType, Object> criteria, SMSActivityReportFilter reportFilter)
        {
            // SMS user groupings are passed through without the not-available replacement used for
            // faxes.
            IList<DailyTrafficActivity> dailyFaxActivities = connection.GetSMSTrafficGroupByDay(criteria);
            IList<WeeklyTrafficActivity> weeklyFaxActivities = connection.GetSMSTrafficGroupByWeek(criteria);
            IList<UserTrafficActivity> userFaxActivities = connection.GetSMSTrafficGroupByUser(criteria);
            SMSUsageReportDataSource dataSource = new SMSUsageReportDataSource(reportFilter, dailyFaxActivities, weeklyFaxActivities, userFaxActivities);
            return new SmsUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the SMS data returned by method GetSMSTrafficGroupByDay method and generates and returns a SMSUsageGroupByDay report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing SMSUsageGroupByDay report</returns>
        private XtraReport GenerateSMSUsageGroupByDay(IDictionary<SMSFilterType, Object> criteria, SMSActivityReportFilter reportFilter)
        {
            IList<DailyTrafficActivity> dailyFaxActivities = connection.GetSMSTrafficGroupByDay(criteria);
            SMSUsageReportDataSource dataSource = new SMSUsageReportDataSource(reportFilter, dailyFaxActivities);
            return new SmsUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the SMS data returned by method GetSMSTrafficGroupByWeek method and generates and returns a SMSUsageGroupByWeek report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing SMSUsageGroupByWeek report</returns>
        private XtraReport GenerateSMSUsageGroupByWeek(IDictionary<SMSFilterType, Object> criteria, SMSActivityReportFilter reportFilter)
        {
            IList<WeeklyTrafficActivity> weeklyFaxActivities = connection.GetSMSTrafficGroupByWeek(criteria);
            SMSUsageReportDataSource dataSource = new SMSUsageReportDataSource(reportFilter, weeklyFaxActivities);
            return new SmsUsageReport(dataSource);
        }

        /// <summary>
        /// Gets the SMS data returned by method GetSMSTrafficGroupByUser method and generates and returns a SMSUsageGroupByUser report
        /// </summary>
        /// <param name="criteria">criteria to be used to request data</param>
        /// <param name="reportFilter">reports filter</param>
        /// <returns>an instance of a DevExpress.XtraReports.UI.XtraReport representing SMSUsageGroupByUser report</returns>
        private XtraReport GenerateSMSUsageGroupByUser(IDictionary<SMSFilterType, Object> criteria, SMSActivityReportFilter reportFilter)
        {
            IList<UserTrafficActivity> userFaxActivities = connection.GetSMSTrafficGroupByUser(criteria);
            SMSUsageReportDataSource dataSource = new SMSUsageReportDataSource(reportFilter, userFaxActivities);
            return new SmsUsageReport(dataSource);
        }

        #endregion

        #region Archive data Generators

        /// <summary>
        /// Gets all the necessary stored procedures to generate archive data and returns a list of objects ready to be used by the ReportGenerator class
        /// </summary>
        /// <returns>A list of objects that can be exported to csv</returns>
        private IList<ArchiveExport> GenerateArchiveData(IDictionary<FaxFilterType, Object> faxCriteria, IDictionary<SMSFilterType, Object> smsCriteria)
        {
            _logger.Info("Method: GetArchiveData");

            IList<ArchiveExport> faxList = GenerateFaxArchiveData(faxCriteria);
            IList<ArchiveExport> smsList = GenerateSMSArchiveData(smsCriteria);

            _logger.Info("Merge WCF objects");
            // Fax rows come before SMS rows in the export, each in the order produced below.
            IEnumerable<ArchiveExport> archiveExports = Enumerable.Empty<ArchiveExport>();
            archiveExports = archiveExports.Concat(faxList);
            archiveExports = archiveExports.Concat(smsList);
            // Count enumerates the concatenation once more just for the log; ToList below walks it
            // again.
            _logger.Info("Merge WCF objects ({0})", archiveExports.Count());

            _logger.Info("Return WCF objects");
            return archiveExports.ToList<ArchiveExport>();
        }

        /// <summary>
        /// Gets all the necessary stored procedures to generate archive fax data and returns a list of objects ready to be used by the ReportGenerator class
        /// </summary>
        /// <returns>A list of objects that can be exported to csv</returns>
        private IList<ArchiveExport> GenerateFaxArchiveData(IDictionary<FaxFilterType, Object> criteria)
        {
            _logger.Info("Method: GetFaxArchiveData");
            _logger.Info("Get database data");

            IList<InboundFax> inboundFaxList = connection.GetInboundFaxes(criteria);
            IList<OutboundFax> outboundFaxList = connection.GetOutboundFaxes(criteria);

            _logger.Info("Get database data ({0})", inboundFaxList.Count + outboundFaxList.Count);

            _logger.Info("Convert faxes objects to WCF objects");

            IList<ArchiveExport> inboundFaxArchiveList = Helper.ConvertInboundFaxItemsToArchiveExport(inboundFaxList);
            IList<ArchiveExport> outboundFaxArchiveList = Helper.ConvertOutboundFaxItemsToArchiveExport(outboundFaxList);
            _logger.Info("Convert faxes objects to WCF objects ({0})", inboundFaxArchiveList.Count + outboundFaxArchiveList.Count);

            _logger.Info("Merge WCF objects");
            // Inbound faxes are listed before outbound ones.
            IEnumerable<ArchiveExport> archiveExports = Enumerable.Empty<ArchiveExport>();
            archiveExports = archiveExports.Concat(inboundFaxArchiveList);
            archiveExports = archiveExports.Concat(outboundFaxArchiveList);
            _logger.Info("Merge WCF objects ({0})", archiveExports.Count());

            _logger.Info("Return WCF objects");
            return archiveExports.ToList<ArchiveExport>();
        }

        /// <summary>
        /// Gets all the necessary stored procedures to generate archive sms data and returns a list of objects ready to be used by the ReportGenerator class
        /// </summary>
        /// <returns>A list of objects that can be exported to csv</returns>
        private IList<ArchiveExport> GenerateSMSArchiveData(IDictionary<SMSFilterType, Object> criteria)
        {
            _logger.Info("Method: GetSMSArchiveData");
            _logger.Info("Get database data");

            IList<InboundSMS> inboundSMSList = connection.GetInboundSMS(criteria);
            IList<OutboundSMS> outboundSMSList = connection.GetOutboundSMS(criteria);

            _logger.Info("Get database data ({0})", inboundSMSList.Count + outboundSMSList.Count);

            _logger.Info("Convert sms objects to WCF objects");

            IList<ArchiveExport> inboundSMSArchiveList = Helper.ConvertInboundSMSItemsToArchiveExport(inboundSMSList);
            IList<ArchiveExport> outboundSMSArchiveList = Helper.ConvertOutboundSMSItemsToArchiveExport(outboundSMSList);
            _logger.Info("Convert sms objects to WCF objects ({0})", inboundSMSArchiveList.Count + outboundSMSArchiveList.Count);

            _logger.Info("Merge WCF objects");
            // Inbound SMS are listed before outbound ones.
            IEnumerable<ArchiveExport> archiveExports = Enumerable.Empty<ArchiveExport>();
            archiveExports = archiveExports.Concat(inboundSMSArchiveList);
            archiveExports = archiveExports.Concat(outboundSMSArchiveList);
            _logger.Info("Merge WCF objects ({0})", archiveExports.Count());

            _logger.Info("Return WCF objects");
            return archiveExports.ToList<ArchiveExport>();
        }

        #endregion

        #endregion

        #region Reports params methods

        /// <summary>
        /// Build a FaxActivityReportFilter class type from IDictionary FaxFilterType dictionary
        /// </summary>
        /// <param name="criteria">The filter which contains the inputs for the DataSource</param>
        /// <param name="utcOffset">UTC offset</param>
        /// <returns>FaxActivityReportFilter type parameter containing all setting for the report filter</returns>
        private FaxActivityReportFilter GetFaxReportFilter(IDictionary<FaxFilterType, Object> criteria, int utcOffset)
        {
            // Every value is cast straight from the criteria dictionary, so each filter value must
            // already hold the exact type asked for here or the cast throws.
            DateTime from = GetDictionaryValue<DateTime>(criteria, FaxFilterType.DateFrom);
            DateTime to = GetDictionaryValue<DateTime>(criteria, FaxFilterType.DateTo);
            string agentPhone = GetDictionaryValue<String>(criteria, FaxFilterType.HostName);
            string user = GetDictionaryValue<String>(criteria, FaxFilterType.BillingCode);
            string lineNumber = GetDictionaryValue<String>(criteria, FaxFilterType.UserEmail);
            string status = GetDictionaryValue<String>(criteria, FaxFilterType.StatusCode);
            string numberOfPages = GetDictionaryValue<String>(criteria, FaxFilterType.Line);
            // A missing or empty status becomes -1, which means no status filter here; a
            // non-numeric status makes int.Parse throw and stops the whole report.
            StatusCodeFax statusCode = (StatusCodeFax)(string.IsNullOrEmpty(status) ? -1 : int.Parse(status));
            string direction = GetDictionaryValue<String>(criteria, FaxFilterType.Direction);
            // Direction follows the same rule as status: empty maps to -1, a non-numeric value
            // throws.
            DirectionType directionType = (DirectionType)(string.IsNullOrEmpty(direction) ? -1 : int.Parse(direction));

            return new FaxActivityReportFilter(from, to, utcOffset, agentPhone, user, lineNumber, numberOfPages, statusCode, directionType);
        }


        /// <summary>
        /// Build a SMSActivityReportFilter class type from IDictionary SMSFilterType dictionary
        /// </summary>
        /// <param name="criteria">The filter which contains the inputs for the DataSource</param>
        /// <param name="utcOffset">UTC offset</param>
        /// <returns>SMSActivityReportFilter type parameter containing all setting for the report filter</returns>
        private SMSActivityReportFilter GetSMSReportFilter(IDictionary<SMSFilterType, Object> criteria, int utcOffset)
        {
            DateTime from = GetDictionaryValue<DateTime>(criteria, SMSFilterType.DateFrom);
            DateTime to = GetDictionaryValue<DateTime>(criteria, SMSFilterType.DateTo);
            string agentPhone = GetDictionaryValue<String>(criteria, SMSFilterType.HostName);
            string status = GetDictionaryValue<String>(criteria, SMSFilterType.StatusCode);
            // Same -1 rule as the fax filter: empty status means none, non-numeric throws.
            StatusCodeSMS statusCode = (StatusCodeSMS)(string.IsNullOrEmpty(status) ? -1 : int.Parse(status));

            return new SMSActivityReportFilter(from, to, utcOffset, agentPhone, statusCode);
        }

        #endregion

        #region Build report filters methods

        /// <summary>
        /// Create a IDictionary FaxFilterType dictionary from method paramaters
        /// </summary>
        /// <param name="periodDates">Dates filter</param>
        /// <param name="reportFilters">a list of filters</param>
        /// <returns>IDictionary FaxFilterType dictionary type </returns>
        private IDictionary<FaxFilterType, Object> BuildFaxFilters(DateRange periodDates, IList<ReportFilter> reportFilters)
        {
            IDictionary<FaxFilterType, Object> criteria = new Dictionary<FaxFilterType, Object>();

            // DateFrom and DateTo are read through Value, so a range missing either date throws
            // here before any report is chosen.
            criteria.Add(new KeyValuePair<FaxFilterType, Object>(FaxFilterType.DateFrom, periodDates.DateFrom.Value));
            criteria.Add(new KeyValuePair<FaxFilterType, Object>(FaxFilterType.DateTo, periodDates.DateTo.Value));

            if (reportFilters != null)
            {
                foreach (ReportFilter reportFilter in reportFilters)
                {
                    // The filter type is cast into the fax enum by number, so fax and SMS filter
                    // types must share numeric values; a repeated filter type, or one equal to
                    // FromDate or ToDate, makes Add throw.
                    criteria.Add(new KeyValuePair<FaxFilterType, Object>((FaxFilterType)reportFilter.FilterType, reportFilter.FilterValue));
                }
            }

            return criteria;
        }


        /// <summary>
        /// Create a IDictionary SMSFilterType dictionary from method paramaters
        /// </summary>
        /// <param name="periodDates">Dates filter</param>
        /// <param name="reportFilters">a list of filters</param>
        /// <returns>IDictionary SMSFilterType dictionary type </returns>
        private IDictionary<SMSFilterType, Object> BuildSMSFilters(DateRange periodDates, IList<ReportFilter> reportFilters)
        {
            IDictionary<SMSFilterType, Object> criteria = new Dictionary<SMSFilterType, Object>();

            criteria.Add(new KeyValuePair<SMSFilterType, Object>(SMSFilterType.DateFrom, periodDates.DateFrom.Value));
            criteria.Add(new KeyValuePair<SMSFilterType, Object>(SMSFilterType.DateTo, periodDates.DateTo.Value));

            if (reportFilters != null)
            {
                foreach (ReportFilter reportFilter in reportFilters)
                {
                    // The same filter list is cast into the SMS enum, so every incoming filter
                    // lands in both dictionaries whether or not it means anything for SMS.
                    criteria.Add(new KeyValuePair<SMSFilterType, Object>((SMSFilterType)reportFilter.FilterType, reportFilter.FilterValue));
                }
            }

            return criteria;
        }

        #endregion

        #region Report export method

        /// <summary>
        /// Exports a report to a specific format type
        /// </summary>
        /// <param name="report">The report to be exported.</param>
        /// <param name="exportFormat">Export format (pdf or xls)</param>
        /// <returns>Bytes array representing an exported report in specific format</returns>
        private byte[] ExportReport(XtraReport report, ReportExportFormat exportFormat)
        {
            // A null report yields null, unlike an unknown format, which yields an empty array.
            if (report == null)
            {
                return null;
            }

            // An unsupported format is only logged, and the caller receives an empty array rather
            // than null or an exception.
            MemoryStream stream = new MemoryStream();

            switch (exportFormat)
            {
                case ReportExportFormat.PDF:
                    _logger.Info("Export report to pdf");
                    report.ExportToPdf(stream);
                    break;
                case ReportExportFormat.XLS:
                    _logger.Info("Export report to xls");
                    report.ExportToXls(stream);
                    break;
                default:
                    _logger.Error("Report cannot be exported due to an invalid export format");
                    break;
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Exports a List containing archive data to a specific format type
        /// </summary>
        /// <param name="filename">The archive file name to export.</param>
        /// <param name="archiveList">The list to be exported.</param>
        /// <param name="csvHeaderMapping">The archive columns to be exported.</param>
        /// <param name="exportFormat">Export format (csv or compressed csv)</param>
        /// <returns>Bytes array representing archive data in specific format</returns>
        private byte[] ExportArchiveData(string filename, IList<ArchiveExport> archiveList, IDictionary<string, string> csvHeaderMapping, ReportExportFormat exportFormat)
        {
            MemoryStream memStream = new MemoryStream();

            // The writer is disposed before the stream is read, so any buffered CSV text is
            // flushed first; this relies on the writer leaving memStream usable afterwards, as the
            // later ToArray needs.
            using (CsvFileWriterGeneric<ArchiveExport> writer = new CsvFileWriterGeneric<ArchiveExport>(memStream, csvHeaderMapping))
            {
                writer.Write(archiveList);
            }

            // Pdf or Xls requested for archive data is logged as invalid, but the uncompressed CSV
            // bytes are still returned.
            switch (exportFormat)
            {
                case ReportExportFormat.CSV_COMPRESSED:
                    _logger.Info("Export report to compressed csv");
                    // The name passed in is turned into the entry name inside the zip, so the
                    // archive holds a single file named from the report name.
                    filename = LANDETRO.DorneNix.Settings.Helper.GetFilename(exportFormat, filename);
                    // The plain stream is replaced by the zipped one; only the zipped bytes are
                    // returned for this format.
                    memStream = Compress(memStream, filename);
                    break;
                case ReportExportFormat.CSV:
                    _logger.Info("Export report to csv");
                    break;
                default:
                    _logger.Error("Report cannot be exported due to an invalid export format");
                    break;
            }

            return memStream.ToArray();
        }

        /// <summary>
        /// Compress a memory stream
        /// </summary>
        /// <returns>memory stream object with compressed data</returns>
        private MemoryStream Compress(MemoryStream memStreamIn, string zipFilename)
        {
            // ToArray copies the whole buffer regardless of the current position, so the input
            // need not be rewound.
            byte[] content = memStreamIn.ToArray();
            MemoryStream outputMemStream = new MemoryStream();

            // Disposing the zip stream writes the central directory, which the archive needs to be
            // readable; it also closes outputMemStream, which is why the caller only calls
            // ToArray, still allowed on a closed MemoryStream.
            using (ZipOutputStream zipStream = new ZipOutputStream(outputMemStream))
            {              
                // Level 9 is the strongest Deflate setting, trading CPU time for size.
                zipStream.SetLevel(9);
                ZipEntry zipEntry = new ZipEntry(zipFilename);
                // The entry carries local server time, not UTC.
                zipEntry.DateTime = DateTime.Now;
                zipStream.PutNextEntry(zipEntry);
                zipStream.Write(content, 0, content.Length);
            }

            return outputMemStream;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Get generic variable from the dictionary
        /// </summary>
        /// <typeparam name="T">Variable type</typeparam>
        /// <param name="criteria">Dictionary object</param>
        /// <param name="key">The key type of FaxFilterType</param>
        /// <returns>returns the value of a specific key in the IDictionary<FaxFilterType, Object> </returns>
        private T GetDictionaryValue<T>(IDictionary<FaxFilterType, Object> criteria, FaxFilterType key)
        {
            // A missing key gives default(T): null for strings and DateTime.MinValue for dates.
            if (criteria.ContainsKey(key))
            {
                // A present key whose value is null casts to null for strings but throws for
                // DateTime.
                return (T)criteria[key];
            }

            return default(T);
        }

        /// <summary>
        /// Get generic variable from the dictionary
        /// </summary>
        /// <typeparam name="T">Variable type</typeparam>
        /// <param name="criteria">Dictionary object</param>
        /// <param name="key">The key type of SMSFilterType</param>
        /// <returns>returns the value of a specific key in the IDictionary<SMSFilterType, Object> </returns>
        private T GetDictionaryValue<T>(IDictionary<SMSFilterType, Object> criteria, SMSFilterType key)
        {
            if (criteria.ContainsKey(key))
            {
                return (T)criteria[key];
            }

            return default(T);
        }


        /// <summary>
        /// Update the User property for activities with empty or null User property
        /// </summary>
        /// <param name="activities">Activities collection that need to be analyzed</param>
        /// <returns>Activities collection that need to analyzed</returns>
        private IList<UserTrafficActivity> ReplaceFaxActivitiesUnknownUsers(IList<UserTrafficActivity> activities)
        {
            // Entries are changed in place, so the list given is the same one returned, now with
            // an empty or null user replaced by the not-available text.
            foreach (UserTrafficActivity faxActivity in activities)
            {
                if (string.IsNullOrEmpty(faxActivity.User))
                {
                    faxActivity.User = Strings.RoutedToNotAvailable;
                }
            }

            return activities;
        }

        /// <summary>
        /// Update the User property for activities with empty or null User property
        /// </summary>
        /// <param name="activities">Activities collection that need to be analyzed</param>
        /// <returns>Activities collection that need to analyzed</returns>
        private IList<UserStatusActivity> ReplaceFaxActivitiesUnknownUsers(IList<UserStatusActivity> activities)
        {
            foreach (UserStatusActivity faxActivity in activities)
            {
                if (string.IsNullOrEmpty(faxActivity.User))
                {
                    faxActivity.User = Strings.RoutedToNotAvailable;
                }
            }

            return activities;
        }

        /// <summary>
        /// Update the User property for activities with empty or null User property
        /// </summary>
        /// <param name="userFaxActivities">Activities collection that need to be analyzed</param>
        /// <returns>Activities collection that need to analyzed</returns>
        private IList<LineAndUserTrafficActivity> ReplaceFaxActivitiesUnknownUsers(IList<LineAndUserTrafficActivity> userFaxActivities)
        {
            foreach (LineAndUserTrafficActivity lineUsers in userFaxActivities)
            {
                // Each line holds its own user list; every nested entry is patched, and an empty
                // Activities list is just skipped.
                foreach (UserTrafficActivity faxActivity in lineUsers.Activities)
                {
                    if (string.IsNullOrEmpty(faxActivity.User))
                    {
                        faxActivity.User = Strings.RoutedToNotAvailable;
                    }
                }
            }

            return userFaxActivities;
        }

        #endregion

        #endregion

        #endregion
    }
}
