using System;
using System.Collections.Generic;

namespace LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections
{
    /// <summary>
    /// Storage operations for custom and scheduled reports; disposing releases the underlying
    /// connection.
    /// </summary>
    public interface IReportOptionsData	: IDisposable
    {
        bool SaveCustomReport(CustomReport report);

        /// <summary>
        /// Returns a per-ID outcome so a batch delete can report partial success.
        /// </summary>
        IDictionary<Guid, bool> DeleteCustomReports(Guid[] reportID);

        bool DeleteCustomReport(Guid reportID);

        /// <summary>
        /// Removes every custom report owned by the given user.
        /// </summary>
        void DeleteUserCustomReports(Guid userID);

        CustomReport GetCustomReportByID(Guid reportID);

        IList<CustomReport> GetAllUserCustomReports(Guid userID);

        bool SaveScheduledReport(ScheduledReport report);

        IDictionary<Guid, bool> DeleteScheduledReports(Guid[] reportIDs);

        bool DeleteScheduledReport(Guid reportID);

        void DeleteUserScheduledReports(Guid userID);

        /// <summary>
        /// Loads one scheduled report with its filters and email action.
        /// </summary>
        ScheduledReport GetScheduledReportByID(Guid ID);

        IList<ScheduledReport> GetAllUserScheduledReports(Guid userID);

        /// <summary>
        /// Returns all the scheduled reports
        /// </summary>
        IList<ScheduledReport> GetAllScheduledReports();

        /// <summary>
        /// Gets the number of custom reports, scheduled reports, and history (attempts)
        /// </summary>
        ReportsCount GetReportsCount(Guid userID);
    }
}
