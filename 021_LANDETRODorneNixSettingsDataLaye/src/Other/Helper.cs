using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LANDETRO.DorneNix.Utilities.Extensions;

namespace LANDETRO.DorneNix.Settings.DataLayer.Other
{
    /// <summary>
    /// Turns joined result sets, one row per child record, into report objects grouped by report
    /// ID.
    /// </summary>
    internal sealed class Helper
    {
        /// <summary>
        /// Rows for one report may repeat once per filter; the dictionary ensures each ID yields
        /// one CustomReport, and the output order is whatever Values enumerates.
        /// </summary>
        public static IList<CustomReport> GetCustomReportsFromReader(IDataReader dataReader)
        {
            CustomReport customReport = null;
            ReportFilter reportFilter = null;
            var reportFilterID = Guid.Empty;
            var customReportID = Guid.Empty;
            IDictionary<Guid, CustomReport> customReportList = new Dictionary<Guid, CustomReport>();

            while (dataReader.Read())
            {
                customReportID = dataReader.GetDBValue<string>("ID").ToGuid();
                // Report-level columns are read only from the first row seen for an ID; later rows
                // with that ID only add filters.
                if (!customReportList.ContainsKey(customReportID))
                {
                    customReport = new CustomReport();
                    customReport.ID = customReportID;
                    customReport.UserID = dataReader.GetDBValue<string>("UserID").ToGuid();
                    customReport.ReportType = (ReportType)dataReader.GetDBValue<int>("ReportType");
                    customReport.DisplayName = dataReader.GetDBValue<string>("DisplayName");
                    customReport.Description = dataReader.GetDBValue<string>("Description");

                    var scopeType = (ScopeType)dataReader.GetDBValue<int>("Scope");
                    // A None scope leaves Scope null rather than an empty Scope object.
                    if (scopeType != ScopeType.None)
                    {
                        customReport.Scope = new Scope();
                        customReport.Scope.Type = scopeType;
                        var dateFrom = dataReader.GetDBValue<DateTime?>("ScopeStartDate");
                        var dateTo = dataReader.GetDBValue<DateTime?>("ScopeEndDate");

                        // A date range is kept only when both ends are present; a row with just
                        // one date gets a Scope with a null DateRange.
                        if (dateFrom != null && dateTo != null)
                        {
                            customReport.Scope.DateRange = new DateRange();
                            customReport.Scope.DateRange.DateFrom = dateFrom;
                            customReport.Scope.DateRange.DateTo = dateTo;
                        }
                    }

                    customReport.ExportFormat = (ReportExportFormat)dataReader.GetDBValue<int>("ExportFormat");
                    customReport.DateCreated = dataReader.GetDBValue<DateTime>("DateCreated");
                    customReport.DateModified = dataReader.GetDBValue<DateTime?>("DateModified");

                    customReportList.Add(customReportID, customReport);
                }
                else
                {
                    customReport = customReportList[customReportID];
                }

                // An empty GUID marks a joined row with no filter, so the report is kept with no
                // filters from that row.
                reportFilterID = dataReader.GetDBValue<string>("ReportFilterID").ToGuid();
                if (reportFilterID != Guid.Empty)
                {
                    // Filters are not deduplicated: two rows with the same filter ID add it twice.
                    reportFilter = new ReportFilter();
                    reportFilter.ID = reportFilterID;
                    reportFilter.ReportID = customReport.ID;
                    reportFilter.FilterType = dataReader.GetDBValue<int>("FilterType");
                    reportFilter.FilterValue = dataReader.GetDBValue<string>("FilterValue");
                    customReport.Filters.Add(reportFilter);
                }
            }

            // An empty reader yields an empty list, not null.
            return customReportList.Values.ToList();
        }

        /// <summary>
        /// Same grouping as for custom reports, with one extra joined email action per row.
        /// </summary>
        public static IList<ScheduledReport> GetScheduledReportsFromReader(IDataReader dataReader)
        {
            ScheduledReport scheduledReport = null;
            ReportFilter reportFilter = null;
            ScheduledReportEmailAction scheduledReportEmailAction = null;
            var reportFilterID = Guid.Empty;
            var scheduledReportID = Guid.Empty;
            var scheduledReportEmailActionID = Guid.Empty;
            IDictionary<Guid, ScheduledReport> scheduledReportList = new Dictionary<Guid, ScheduledReport>();

            while (dataReader.Read())
            {
                scheduledReportID = dataReader.GetDBValue<string>("ID").ToGuid();
                if (!scheduledReportList.ContainsKey(scheduledReportID))
                {
                    scheduledReport = new ScheduledReport();
                    scheduledReport.ID = scheduledReportID;
                    scheduledReport.UserID = dataReader.GetDBValue<string>("UserID").ToGuid();
                    scheduledReport.ReportType = (ReportType)dataReader.GetDBValue<int>("ReportType");
                    scheduledReport.DisplayName = dataReader.GetDBValue<string>("DisplayName");
                    scheduledReport.Description = dataReader.GetDBValue<string>("Description");

                    var scopeType = (ScopeType)dataReader.GetDBValue<int>("Scope");
                    if (scopeType != ScopeType.None)
                    {
                        scheduledReport.Scope = new Scope();
                        scheduledReport.Scope.Type = scopeType;
                        var dateFrom = dataReader.GetDBValue<DateTime?>("ScopeStartDate");
                        var dateTo = dataReader.GetDBValue<DateTime?>("ScopeEndDate");

                        if (dateFrom != null && dateTo != null)
                        {
                            scheduledReport.Scope.DateRange = new DateRange();
                            scheduledReport.Scope.DateRange.DateFrom = dateFrom;
                            scheduledReport.Scope.DateRange.DateTo = dateTo;
                        }
                    }

                    scheduledReport.ExportFormat = (ReportExportFormat)dataReader.GetDBValue<int>("ExportFormat");
                    // The flag is stored as an integer; any nonzero value reads as enabled.
                    scheduledReport.Enabled = Convert.ToBoolean(dataReader.GetDBValue<int>("Enabled"));
                    scheduledReport.Frequency = (SchedulingFramework.ScheduleFrequency)dataReader.GetDBValue<int>("Frequency");
                    scheduledReport.StartDate = dataReader.GetDBValue<DateTime>("StartDate");

                    scheduledReport.DateCreated = dataReader.GetDBValue<DateTime>("DateCreated");
                    scheduledReport.DateModified = dataReader.GetDBValue<DateTime?>("DateModified");

                    scheduledReportList.Add(scheduledReportID, scheduledReport);
                }
                else
                {
                    scheduledReport = scheduledReportList[scheduledReportID];
                }

                reportFilterID = dataReader.GetDBValue<string>("ReportFilterID").ToGuid();
                if (reportFilterID != Guid.Empty)
                {
                    reportFilter = new ReportFilter();
                    reportFilter.ID = reportFilterID;
                    reportFilter.ReportID = scheduledReport.ID;
                    reportFilter.FilterType = dataReader.GetDBValue<int>("FilterType");
                    reportFilter.FilterValue = dataReader.GetDBValue<string>("FilterValue");
                    scheduledReport.Filters.Add(reportFilter);
                }

                // An empty GUID means the row carries no email action.
                scheduledReportEmailActionID = dataReader.GetDBValue<string>("EmailActionID").ToGuid();
                if (scheduledReportEmailActionID != Guid.Empty)
                {
                    scheduledReportEmailAction = new ScheduledReportEmailAction();
                    scheduledReportEmailAction.ID = scheduledReportEmailActionID;
                    // The action's report ID comes from its own column, not from the grouping ID.
                    scheduledReportEmailAction.ScheduledReportID = dataReader.GetDBValue<string>("ScheduledReportID").ToGuid();
                    scheduledReportEmailAction.EmailTo = dataReader.GetDBValue<string>("EmailTo");
                    scheduledReportEmailAction.CultureID = dataReader.GetDBValue<int>("CultureID");
                    scheduledReportEmailAction.UICultureID = dataReader.GetDBValue<int>("UICultureID");
                    scheduledReportEmailAction.UtcOffset = dataReader.GetDBValue<int>("UtcOffset");
                    // The action's own dates, which the queries select under these aliases.
                    scheduledReportEmailAction.DateCreated = dataReader.GetDBValue<DateTime>("EmailActionDateCreated");
                    scheduledReportEmailAction.DateModified = dataReader.GetDBValue<DateTime?>("EmailActionDateModified");                    

                    // Each row with an action replaces the previous one, so only the last action
                    // row read for a report is kept.
                    scheduledReport.Action = scheduledReportEmailAction;
                }
            }

            return scheduledReportList.Values.ToList();
        }
    }
}
