using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.WCF.User.ServiceObjects;
using LANDETRO.DorneNix.Settings;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.WCF.Reporting.ServiceObjects;
using Culture = LANDETRO.DorneNix.WCF.User.ServiceObjects.Culture;
using LANDETRO.DorneNix.Utilities.Extensions;
using System.Globalization;
using System.Threading;

namespace LANDETRO.DorneNix.WCF.User.Service
{
    /// <summary>
    /// Serves custom and scheduled report options for a user. Each call opens its own report
    /// options store and disposes it before returning. Dates are kept as server UTC and converted
    /// to and from client local time with the caller's UtcOffset.
    /// </summary>
    public class UserReportOptionsService : WCFServiceBase, IUserReportOptions, IServiceBaseCommon
    {
        #region Custom Reports

        /// <summary>
        /// Save custom report
        /// </summary>
        /// <param name="report">Report to be saved</param>
        public bool SaveCustomReport(CustomReport report)
        {
            try
            {
                Logger.Instance.Info("Method: SaveCustomReport");
                // GetReportOptionsStore may return null. A using block accepts null and skips
                // Dispose, so the first call on the store throws here and the method returns
                // false.
                using (var reportOptionsData = GetReportOptionsStore())
                {                  
                    return reportOptionsData.SaveCustomReport(report);
                }
            }
            catch (FaultException<DuplicateReportNameException>)
            {
                // Duplicate report names reach the client as this fault instead of being turned
                // into false, so the client can tell the cause apart. Using throw; keeps the
                // original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes custom reports
        /// </summary>
        /// <param name="reportIds">Array of the custom reports to be deleted</param>
        public IDictionary<Guid, bool> DeleteCustomReports(Guid[] reportIds)
        {
            try
            {
                Logger.Instance.Info("Method: DeleteCustomReports");
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    // The per-id result map is returned exactly as the store built it.
                    return reportOptionsData.DeleteCustomReports(reportIds);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                // An empty map on failure looks the same as a request with no ids.
                return new Dictionary<Guid, bool>();
            }
        }

          /// <summary>
        /// Delete custom report
        /// </summary>
        /// <param name="reportId">Id of the custom report to be deleted</param>
        public bool DeleteCustomReport(Guid reportId)
        {
            try
            {
                Logger.Instance.Info("Method: DeleteCustomReport");
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    return reportOptionsData.DeleteCustomReport(reportId);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the custom report by ID
        /// </summary>
        /// <param name="culture">Culture of the client used to make the WCF request</param>
        /// <param name="reportID">ID of the report that is going to be returned</param>
        public CustomReport GetCustomReportByID(Culture culture, Guid reportID)
        {
            try
            {
                Logger.Instance.Info("Method: GetCustomReportByID");
                // The culture is set first, so a null culture or an unknown culture name fails
                // here and the method returns null. The culture stays set on this thread after the
                // call returns.
                UpdatedCurrentThread(culture);
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    CustomReport report = reportOptionsData.GetCustomReportByID(reportID);
                    // A report that is not found comes back as null. Conversion changes the
                    // fetched instance in place.
                    return ServerToClient(culture, report);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns all the custom reports for the client user
        /// </summary>
        /// <param name="culture">Culture of the client used to make the WCF request</param>
        /// <param name="userID">ID of the user making the request</param>
        public IList<CustomReport> GetAllUserCustomReports(Culture culture, Guid userID)
        {
            try
            {
                Logger.Instance.Info("Method: GetAllUserCustomReports");
                UpdatedCurrentThread(culture);
                IList<CustomReport> allCustomReports = null;
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    // The store is disposed before conversion. A null list makes the loop below
                    // throw, and the caller then gets an empty list.
                    allCustomReports = reportOptionsData.GetAllUserCustomReports(userID);
                }
                IList<CustomReport> reports = new List<CustomReport>();
                foreach (var item in allCustomReports)
			    {
			        // One failing conversion discards the whole result. The caller gets an empty
			        // list, not the reports converted so far.
			        reports.Add(ServerToClient(culture, item));
			    }
			    return reports;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return new List<CustomReport>();
            }
        }

        #endregion

        #region Scheduled Reports
              
        /// <summary>
        /// Save scheduled report
        /// </summary>
        /// <param name="culture">Culture of the client used to make the WCF request</param>
        /// <param name="report">Report to be saved</param>
        public bool SaveScheduledReport(Culture culture, ScheduledReport report)
        {
            try
            {
                Logger.Instance.Info("Method: SaveScheduledReport");
                UpdatedCurrentThread(culture);
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    // Dates are moved to UTC before saving. The incoming report object is changed
                    // in place and then saved.
                    report = ClientToServer(culture, report);
                    // True from the store means the scheduler must recompute its next run. If that
                    // call throws, the method returns false even though SaveScheduledReport had
                    // already returned true.
                    bool updateNextJobRun = reportOptionsData.SaveScheduledReport(report);
                    if (updateNextJobRun)
                    {
                        Logger.Instance.Info("CalculateNextJobRun: Initiate wcf");
                        // A short-lived proxy created with impersonation. It is used for a single
                        // call and disposed right after.
                        using (WCFClient<IReportScheduler, WindowsClientMessageInspector> proxy = new WCFClient<IReportScheduler,WindowsClientMessageInspector>(Authentication.Impersonation))
                        {
                            Logger.Instance.Info("CalculateNextJobRun: Invoke method via wcf");
                            proxy.Client.CalculateNextJobRun();
                        }
                    }
                    return updateNextJobRun;
                }
            }
            catch (FaultException<DuplicateReportNameException>)
            {
                // As in SaveCustomReport, a duplicate name goes to the client as a fault.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes scheduled reports
        /// </summary>
        /// <param name="reportIds">Array of the scheduled reports to be deleted</param>
        public IDictionary<Guid, bool> DeleteScheduledReports(Guid[] reportIds)
        {
            try
            {
                Logger.Instance.Info("Method: DeleteScheduledReports");
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    var result =  reportOptionsData.DeleteScheduledReports(reportIds);
                    // The scheduler recalculates once if at least one report was deleted. For {A:
                    // true, B: false} the distinct values are {true, false}, so one scheduler call
                    // is made. For an empty or all-false result, no call is made.
                    var booleanValues = result.Values.Distinct();
                    if (booleanValues.Contains(true))
                    {
                        Logger.Instance.Info("CalculateNextJobRun: Initiate wcf");
                        using (WCFClient<IReportScheduler, WindowsClientMessageInspector> proxy = new WCFClient<IReportScheduler,WindowsClientMessageInspector>(Authentication.Impersonation))
                        {
                            Logger.Instance.Info("CalculateNextJobRun: Invoke method via wcf");
                            proxy.Client.CalculateNextJobRun();
                        }
                    }
                    // The whole per-id map is returned, including ids the store reported as not
                    // deleted.
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return new Dictionary<Guid, bool>();
            }
        }

        /// <summary>
        /// Delete scheduled report
        /// </summary>
        /// <param name="reportID">ID of the scheduled report to be deleted</param>
        public bool DeleteScheduledReport(Guid reportID)
        {
            try
            {
                Logger.Instance.Info("Method: DeleteScheduledReport");
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    // As with saving, only a true result triggers the scheduler recalculation, and
                    // a scheduler failure makes the method return false.
                    bool updateNextJobRun = reportOptionsData.DeleteScheduledReport(reportID);
                    if (updateNextJobRun)
                    {
                        Logger.Instance.Info("CalculateNextJobRun: Initiate wcf");
                        using (WCFClient<IReportScheduler, WindowsClientMessageInspector> proxy = new WCFClient<IReportScheduler,WindowsClientMessageInspector>(Authentication.Impersonation))
                        {
                            Logger.Instance.Info("CalculateNextJobRun: Invoke method via wcf");
                            proxy.Client.CalculateNextJobRun();
                        }
                    }
                    return updateNextJobRun;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the scheduled report by ID
        /// </summary>
        /// <param name="culture">Culture of the client used to make the WCF request</param>
        /// <param name="ID">ID of the report that is going to be returned</param>
        public ScheduledReport GetScheduledReportByID(Culture culture, Guid ID)
        {
            try
            {
                Logger.Instance.Info("Method: GetScheduledReportByID");
                UpdatedCurrentThread(culture);
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    ScheduledReport report = reportOptionsData.GetScheduledReportByID(ID);
                    // Server UTC values, including StartDate and the action dates, are turned into
                    // client local time before the report is returned.
                    return ServerToClient(culture, report);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns all the scheduled reports for the client user
        /// </summary>
        /// <param name="culture">Culture of the client used to make the WCF request</param>
        /// <param name="userID">ID of the user making the request</param>
        public IList<ScheduledReport> GetAllUserScheduledReports(Culture culture, Guid userID)
        {
            try
            {
                Logger.Instance.Info("Method: GetAllUserScheduledReports");
                UpdatedCurrentThread(culture);
                IList<ScheduledReport> allScheduledReports = null;
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    allScheduledReports = reportOptionsData.GetAllUserScheduledReports(userID);
                }
                IList<ScheduledReport> reports = new List<ScheduledReport>();
                // As with custom reports, the conversion loop runs after the store is disposed,
                // and any failure discards the whole list.
                foreach (var item in allScheduledReports)
			    {
			        reports.Add(ServerToClient(culture, item));
			    }
			    return reports;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return new List<ScheduledReport>();
            }
        }
        #endregion

        /// <summary>
        /// Returns the total number of custom and scheduled reports for a user
        /// </summary>
        /// <param name="userID">The User ID</param>
        public ReportsCount GetReportsCount(Guid userID)
        {
            try
            {
                Logger.Instance.Info("Method: GetReportsCount");
                using (var reportOptionsData = GetReportOptionsStore())
                {
                    // Null is returned on failure, so callers must check for it.
                    return reportOptionsData.GetReportsCount(userID);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Handles dispose due when service is being disposed or service
        /// faults.  This method is called by WCF once it is detected that
        /// service faulted or is is being disposed
        /// </summary>
        public void Dispose()
        {
            // Only logs, because every store is opened and disposed within a single call.
            Logger.Instance.Info("Method: Dispose");
        }
        
        /// <summary>
        /// Gets the user setting store instance to operate on.
        /// </summary>
        private LANDETRO.DorneNix.Settings.DataLayer.IUserSettingsData GetUserSettingsStore()
        {
            Logger.Instance.Info("GetUserSettingsStore:: GetUserManagementConnection");
            LANDETRO.DorneNix.Common.ConnectionStrings.IConnectionString connection = DorneNixConfiguration.GetUserManagementConnection();
            if (connection != null)
            {
                Logger.Instance.Info("GetUserSettingsStore:: Connection retrieved ({0}), get database store", connection.URI);
                return DorneNix.Settings.DataLayer.DatabaseConnections.FactoryDataConnection.GetUserSettingsStore(connection.ConnectionString);
            }
            else
            {
                Logger.Instance.Error("GetUserSettingsStore:: Connection could not be retrieved");
                return null;
            }
        }

        /// <summary>
        /// Gets the report option store instance to operate on.
        /// </summary>
        private LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections.IReportOptionsData GetReportOptionsStore()
        {
            Logger.Instance.Info("GetReportOptionsStore:: GetUserManagementConnection");
            LANDETRO.DorneNix.Common.ConnectionStrings.IConnectionString connection = DorneNixConfiguration.GetUserManagementConnection();
            // Null is returned when no connection is available. Callers put the result in a using
            // block, which allows null, and the first call on it fails inside their try.
            if (connection != null)
            {
                // Only the URI is logged; the connection string goes only to the factory.
                Logger.Instance.Info("GetReportOptionsStore:: Connection retrieved ({0}), get database store", connection.URI);
                return DorneNix.Settings.DataLayer.DatabaseConnections.FactoryDataConnection.GetReportOptionsStore(connection.ConnectionString);
            }
            else
            {
                Logger.Instance.Error("GetReportOptionsStore:: Connection could not be retrieved");
                return null;
            }
        }

        #region Helpers

        /// <summary>
        /// Converts the client local time to server UTC time 
        /// </summary>
        /// <param name="culture">Culture of the client</param>
        /// <param name="report">The custom report containing the local client time</param>
        /// <returns>The custom report containing the converted UTC time</returns>
        private CustomReport ClientToServer(Culture culture, CustomReport report)
        {
            // With a null culture or report nothing is converted, and the same reference is
            // returned. Conversion changes the given object; no copy is made.
            if (culture != null && report != null)
            {
                report.DateCreated = report.DateCreated.ToUtc(culture.UtcOffset);
                // DateModified is nullable and is converted only when set.
                if (report.DateModified.HasValue)
                {
                    report.DateModified = report.DateModified.Value.ToUtc(culture.UtcOffset);
                }
            }
            return report;
        }

        /// <summary>
        /// Converts the server UTC time to client local time
        /// </summary>
        /// <param name="culture">Culture of the client</param>
        /// <param name="report">The custom report containing the UTC time</param>
        /// <returns>The custom report containing the converted client local time</returns>
        private CustomReport ServerToClient(Culture culture, CustomReport report)
        {
            if (culture != null && report != null)
            {
                report.DateCreated = report.DateCreated.ToClientTime(culture.UtcOffset);
                if (report.DateModified.HasValue)
                {
                    report.DateModified = report.DateModified.Value.ToClientTime(culture.UtcOffset);
                }
            }
            return report;
        }

        /// <summary>
        /// Converts the server UTC time to client local time
        /// </summary>
        /// <param name="culture">Culture of the client</param>
        /// <param name="report">The scheduled report containing the UTC time</param>
        /// <returns>The scheduled report containing the converted client local time</returns>
        private ScheduledReport ServerToClient(Culture culture, ScheduledReport report)
        {
            if (culture != null && report != null)
            {
                // ClientToServer and ServerToClient must cover the same fields: StartDate,
                // DateCreated, DateModified and the action's dates. Otherwise a field would be
                // saved in one time base and returned in another, so a new date field has to be
                // added to both.
                report.StartDate = report.StartDate.ToClientTime(culture.UtcOffset);
                report.DateCreated = report.DateCreated.ToClientTime(culture.UtcOffset);
                if (report.DateModified.HasValue)
                {
                    report.DateModified = report.DateModified.Value.ToClientTime(culture.UtcOffset);
                }

                // Action is optional; its dates are converted only when it is present.
                if (report.Action != null)
                {
                    report.Action.DateCreated = report.Action.DateCreated.ToClientTime(culture.UtcOffset);
                    if (report.Action.DateModified.HasValue)
                    {
                        report.Action.DateModified = report.Action.DateModified.Value.ToClientTime(culture.UtcOffset);
                    }
                }
            }
            return report;
        }

        /// <summary>
        /// Converts the client local time to server UTC time 
        /// </summary>
        /// <param name="culture">Culture of the client</param>
        /// <param name="report">The scheduled report containing the local client time</param>
        /// <returns>The scheduled report containing the converted UTC time</returns>
        private ScheduledReport ClientToServer(Culture culture, ScheduledReport report)
        {
            if (culture != null && report != null)
            {
                report.StartDate = report.StartDate.ToUtc(culture.UtcOffset);
                report.DateCreated = report.DateCreated.ToUtc(culture.UtcOffset);
                if (report.DateModified.HasValue)
                {
                   report.DateModified = report.DateModified.Value.ToUtc(culture.UtcOffset);
                }

                if (report.Action != null)
                {
                    report.Action.DateCreated = report.Action.DateCreated.ToUtc(culture.UtcOffset);
                    if (report.Action.DateModified.HasValue)
                    {
                        report.Action.DateModified = report.Action.DateModified.Value.ToUtc(culture.UtcOffset);
                    }
                }
            }
            return report;
        }
        
        /// <summary>
        /// Updates the Current UI Culture of the request based on provided incoming culture
        /// </summary>
        /// <param name="culture">Culture information of the request</param>
        private void UpdatedCurrentThread(Culture culture)
        {
            // CultureID and UICultureID must be names CultureInfo recognizes. An unknown name
            // throws CultureNotFoundException and a null culture throws NullReferenceException,
            // and the calling method catches both. These settings govern later formatting on this
            // thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture.CultureID);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture.UICultureID);
            Logger.Instance.Info("Current thread Culture changed to '{0}' and UICulture to '{1}'", Thread.CurrentThread.CurrentCulture.ToString(), Thread.CurrentThread.CurrentUICulture.ToString());
        }

        #endregion
    }
}
