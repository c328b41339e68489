using LANDETRO.DorneNix.Utilities;
using System;

namespace LANDETRO.DorneNix.Settings
{
    public class Helper
    {
        /// <summary>
        /// Turns a scope into a UTC range starting at midnight today; every relative scope runs up
        /// to the end of today.
        /// </summary>
        public static DateRange GetScopeDateRange(Scope scope)
        {
            DateRange dateRange = new DateRange();
            // Today's UTC date at midnight; local time plays no part here.
            DateTime utcDateTime = DateTime.UtcNow.Date;
            DateTime endDate = utcDateTime.GetEndDate();

            switch (scope.Type)
            {
                #region Days
                case ScopeType.Today:
                    dateRange.DateFrom = utcDateTime;
                    dateRange.DateTo = endDate;
                    break;
                case ScopeType.Yesterday:
                    dateRange.DateFrom = utcDateTime.AddDays(-1);
                    // Yesterday ends at the end of that day rather than today.
                    dateRange.DateTo = dateRange.DateFrom.Value.GetEndDate();
                    break;
                case ScopeType.Last7Days:
                    // Last7Days spans eight calendar days, today included: on the 10th it starts
                    // on the 3rd.
                    dateRange.DateFrom = utcDateTime.AddDays(-7);
                    dateRange.DateTo = endDate;
                    break;
                case ScopeType.ThisMonth:
                    // First day of the current UTC month, e.g. on 17 March it starts 1 March.
                    dateRange.DateFrom = new DateTime(utcDateTime.Year, utcDateTime.Month, 1);
                    dateRange.DateTo = endDate;
                    break;
                #endregion

                #region Months
                case ScopeType.Last3Months:
                    // AddMonths clamps to the month's last day: on 31 May the start is 28 or 29
                    // February.
                    dateRange.DateFrom = utcDateTime.AddMonths(-3);
                    dateRange.DateTo = endDate;
                    break;
                case ScopeType.Last6Months:
                    dateRange.DateFrom = utcDateTime.AddMonths(-6);
                    dateRange.DateTo = endDate;
                    break;
                case ScopeType.Last12Months:
                    dateRange.DateFrom = utcDateTime.AddMonths(-12);
                    dateRange.DateTo = endDate;
                    break;
                #endregion

                #region Relative
                case ScopeType.Last10Days:
                    dateRange.DateFrom = utcDateTime.AddDays(-10);
                    dateRange.DateTo = endDate;
                    break;
                case ScopeType.Last20Days:
                    dateRange.DateFrom = utcDateTime.AddDays(-20);
                    dateRange.DateTo = endDate;
                    break;
                case ScopeType.Last30Days:
                    dateRange.DateFrom = utcDateTime.AddDays(-30);
                    dateRange.DateTo = endDate;
                    break;
                case ScopeType.Last60Days:
                    dateRange.DateFrom = utcDateTime.AddDays(-60);
                    dateRange.DateTo = endDate;
                    break;
                #endregion

                #region Custom
                case ScopeType.Custom:
                    // Custom copies the caller's range as-is, so a null scope.DateRange throws
                    // here and either bound may stay null.
                    dateRange.DateFrom = scope.DateRange.DateFrom;
                    dateRange.DateTo = scope.DateRange.DateTo;
                    break;
                #endregion

                // None and unknown values fall back to today.
                default:
                    dateRange.DateFrom = utcDateTime;
                    dateRange.DateTo = endDate;
                    break;
            }

            return dateRange;
        }

        /// <summary>
        /// Groups the four fax usage kinds; archives and status reports are not included.
        /// </summary>
        public static bool IsFaxUsage(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.DailyFaxUsage:
                case ReportType.FaxUsage:
                case ReportType.UserFaxUsage:
                case ReportType.WeeklyFaxUsage:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsFaxLineUsage(ReportType reportType)
        {
            if (reportType == ReportType.FaxLineUsage)
            {
                return true;
            }
            return false;
        }

        public static bool IsSMSUsage(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.DailySmsUsage:
                case ReportType.SmsUsage:
                case ReportType.UserSmsUsage:
                case ReportType.WeeklySmsUsage:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsFaxArchive(ReportType reportType)
        {
            if (reportType == ReportType.FaxArchive)
            {
                return true;
            }
            return false;
        }

        public static bool IsFaxStatus(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.FaxStatus:
                case ReportType.FaxStatusGroupByLine:
                case ReportType.FaxStatusGroupByUser:
                case ReportType.FaxStatusGroupByDay:
                case ReportType.FaxStatusGroupByWeek:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsDetailedFaxLine(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.DetailedLineUsage:
                case ReportType.DetailedLineUsageGroupByUser:
                case ReportType.DetailedLineUsageGroupByDay:
                case ReportType.DetailedLineUsageGroupByWeek:
                case ReportType.DetailedLineUsageGroupByStatus:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsGraphicalLineUsage(ReportType reportType)
        {
            if (reportType == ReportType.GraphicalLineUsage)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The attachment name for compressed CSV ends in .zip, while GetFilename gives the inner
        /// .csv name; None and PDF both give .pdf.
        /// </summary>
        public static string GetAttachmentName(ReportExportFormat exportFormat, string filename)
        {
            string extension;

            switch (exportFormat)
            {
                case ReportExportFormat.XLS:
                    extension = "xls";
                    break;
                case ReportExportFormat.CSV:
                    extension = "csv";
                    break;
                case ReportExportFormat.CSV_COMPRESSED:
                    extension = "zip";
                    break;
                default:
                    extension = "pdf";
                    break;
            }

            return string.Format("{0}.{1}", filename, extension);
        }

        /// <summary>
        /// Name of the file itself, so compressed CSV is still .csv here.
        /// </summary>
        public static string GetFilename(ReportExportFormat exportFormat, string filename)
        {
            string extension;

            switch (exportFormat)
            {
                case ReportExportFormat.XLS:
                    extension = "xls";
                    break;
                case ReportExportFormat.CSV:
                case ReportExportFormat.CSV_COMPRESSED:
                    extension = "csv";
                    break;
                default:
                    extension = "pdf";
                    break;
            }

            return string.Format("{0}.{1}", filename, extension);
        }
    }
}
