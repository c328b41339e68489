using System;
using System.Collections.Generic;
using System.Linq;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Settings.DataLayer.Other;
using LANDETRO.DorneNix.Utilities.Extensions;
using System.Data;
using System.ServiceModel;
using LANDETRO.DorneNix.Utilities;

namespace LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections
{
    using Helper = LANDETRO.DorneNix.Settings.DataLayer.Other.Helper;

    /// <summary>
    ///     Represents the Report Options Database Connection.
    /// </summary>
    abstract internal class BaseConnection : BaseDAL, IReportOptionsData, IUserSettingsData, IDisposable
    {
        #region Fields

        /// <summary>
        /// This is the table name for per-user settings. The queries below spell it out literally
        /// rather than using this constant.
        /// </summary>
        protected const string USERSETTINGSTABLE = "tbusersettings";

        protected static ILogger _log;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes the logger.
        /// </summary>
        static BaseConnection()
        {
            // If the logger cannot be obtained, the exception escapes the static constructor.
            // Every later use of the type then fails with TypeInitializationException.
            string loggerName = "Settings.Datalayer";
            _log = LogManager.GetLogger(loggerName);
            if (_log == null)
            {
                throw new NullReferenceException(string.Format("Failed to initialize logger {0}", loggerName));
            }
        }

        /// <summary>
        ///     Initializes a new instance of the BaseConnection class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public BaseConnection(string connectionString)
           : base(connectionString)
		{ }

        #endregion


        #region IReportOptionsData Members

        /// <summary>
        ///     Saves the specified Custom report.
        /// </summary>
        /// <param name="report">The Custom report.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if report is null.</exception>
        /// <exception cref="System.ServiceModel.FaultException{DuplicateReportNameException}">thrown if report display name already exists</exception>
        public bool SaveCustomReport(CustomReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            // The name lookup filters only on DisplayName, with no UserID condition. Display names
            // are therefore checked across all users' custom reports, not per user. Only the first
            // matching row is compared.
            CustomReport toCompareReport = GetCustomReport(report.DisplayName);
            bool exists = CustomReportExists(report.ID);

            if ( toCompareReport != null)
            {
                // A save is refused when the display name is already used by a different report.
                // With && binding tighter than ||, this reads as "(exists and the IDs differ) or
                // the report is new". A new report whose name is taken is always refused. An
                // existing report keeping its own name passes. For example, report X renamed to
                // "Weekly" while report Y already holds "Weekly" is refused.
                if (exists && toCompareReport.ID != report.ID || !exists)
                {
                    var ex = new DuplicateReportNameException("Report name already exists.");
                    throw new FaultException<DuplicateReportNameException>(ex);
                }
            }
            if (!exists)
            {
                return CreateCustomReport(report);
            }
            return UpdateCustomReport(report);
        }

        /// <summary>
        /// Deletes the specified reports
        /// </summary>
        /// <param name="reportIDs">The IDs of the reports to be deleted</param>
        /// <returns>Dictionary containing report IDs and deletion status</returns>
        public IDictionary<Guid, bool> DeleteCustomReports(Guid[] reportIDs)
        {
            IDictionary<Guid, bool> dicCustomReportsDeletionResult = new Dictionary<Guid, bool>();
            // Each report is deleted in its own transaction, so earlier deletions stay committed
            // if a later one fails or throws. A repeated ID in the array makes Dictionary.Add
            // throw ArgumentException after that ID has already been processed.
            foreach (Guid reportId in reportIDs)
            {
                var bResult = DeleteCustomReport(reportId);
                dicCustomReportsDeletionResult.Add(reportId, bResult);
            }
            return dicCustomReportsDeletionResult;
        }

        /// <summary>
        /// Deletes the specified Custom Report including its filters
        /// </summary>
        /// <param name="reportID">The ID of the report to be deleted</param>
        /// <returns>True if successful; otherwise, false</returns>
        public bool DeleteCustomReport(Guid reportID)
        {
            // The parameter prefix comes from the concrete subclass, so the same SQL text can run
            // against providers that use different parameter markers.
            string parameterPrefix = GetParameterPrefix();

            using (IDbTransaction transaction = Connection.BeginTransaction())
            {                
                try
                {
                    bool bSuccess = false;

                    bool b;

                    // First remove the report filters
                    b = this.DeleteReportFilters(reportID, transaction);
                    // The report row is deleted only when the filter delete returns true. Commit
                    // happens only when both steps succeed. Otherwise nothing is committed and
                    // false is returned.
                    if (b)
                    {
                        // Remove Custom Report
                        var b2 = this.DeleteCustomReport(reportID, transaction);

                        bSuccess = b && b2;
                        if (bSuccess)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                    return bSuccess;
                }
                catch
                {
                    // Any exception rolls back before rethrowing, so a failed delete leaves the
                    // report and its filters as they were.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes the custom reports for the user
        /// </summary>
        /// <param name="userID">The ID of the user</param>        
        public void DeleteUserCustomReports(Guid userID)
        {            
            string parameterPrefix = this.GetParameterPrefix();

            _log.Info("Deleting custom reports for user {0}", userID);
            
            using (IDbTransaction transaction = Connection.BeginTransaction())
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    cmd.Transaction = transaction;

                    // Delete the report filters
                    cmd.CommandText = "DELETE FROM ReportFilter WHERE ID IN\r\n" +
                                                    "(\r\n\t" +
                                                    "SELECT\r\n\t\t" +
                                                    "rptFilter.ID\r\n\t" +
                                                    "FROM\r\n\t\t" +
                                                    "CustomReport rpt INNER JOIN ReportFilter rptFilter ON\r\n\t\t" +
                                                    "rpt.ID = rptFilter.ReportID\r\n\t" +
                                                    "WHERE\r\n\t\t" +
                                                    "rpt.UserID = @UserID\r\n" +
                                                    ")";    

                    cmd.CommandType = CommandType.Text;
                    this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, userID.ToString());
                    Execute(cmd);
                }

                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    cmd.Transaction = transaction;

                    //Delete the custom report
                    cmd.CommandText = "DELETE FROM CustomReport WHERE UserID = @UserID";                    
                    cmd.CommandType = CommandType.Text;
                    this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, userID.ToString());
                    Execute(cmd);
                }

                // Both deletes commit together. There is no catch here, so an exception from
                // either command leaves the transaction uncommitted and it is disposed by the
                // using block.
                transaction.Commit();

                _log.InfoFormat("Succesfully deleted custom reports for user {0}", userID);
            }            
        }

        /// <summary>
        ///     Retrieve the Report
        /// </summary>
        /// <param name="reportID">the report ID that we want to retrive</param>
        /// <returns>return the report associated to the reportID </returns>
        public CustomReport GetCustomReportByID(Guid reportID)
        {
            const string query =            "SELECT\r\n" +
                                            " rpt.ID\r\n" +
                                            ",rpt.UserID\r\n" +
                                            ",rpt.ReportType\r\n" +
                                            ",rpt.DisplayName\r\n" +
                                            ",rpt.Description\r\n" +
                                            ",rpt.Scope\r\n" +
                                            ",rpt.ScopeStartDate\r\n" +
                                            ",rpt.ScopeEndDate\r\n" +
                                            ",rpt.ExportFormat\r\n" +
                                            ",rpt.DateCreated\r\n" +
                                            ",rpt.DateModified\r\n" +
                                            ",rptFtr.ID as ReportFilterID\r\n" +
                                            ",rptFtr.FilterType\r\n" +
                                            ",rptFtr.FilterValue\r\n" +
                                        "FROM\r\n" +
                                            "CustomReport rpt LEFT OUTER JOIN ReportFilter rptFtr ON\r\n" +
                                            "rpt.ID = rptFtr.ReportID\r\n" +
                                        "WHERE\r\n" +
                                            "rpt.ID = @ID";

            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;
                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, reportID.ToString());

                // The left outer join returns one row per filter, and a report with no filters
                // still yields one row with null filter columns. The helper turns these rows into
                // reports, and only the first is returned. Null means no report has this ID.
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    return Helper.GetCustomReportsFromReader(reader).FirstOrDefault();
                }
            }

        }

        /// <summary>
        ///     Retrieves the Custom Reports.
        /// </summary>
        /// <param name="userID">The userID.</param>
        /// <returns>All user reports defined, may return null if none defined</returns>
        public IList<CustomReport> GetAllUserCustomReports(Guid userID)
        {
            const string query =            "SELECT\r\n" +
                                            " rpt.ID\r\n" +
                                            ",rpt.UserID\r\n" +
                                            ",rpt.ReportType\r\n" +
                                            ",rpt.DisplayName\r\n" +
                                            ",rpt.Description\r\n" +
                                            ",rpt.Scope\r\n" +
                                            ",rpt.ScopeStartDate\r\n" +
                                            ",rpt.ScopeEndDate\r\n" +
                                            ",rpt.ExportFormat\r\n" +
                                            ",rpt.DateCreated\r\n" +
                                            ",rpt.DateModified\r\n" +
                                            ",rptFtr.ID as ReportFilterID\r\n" +
                                            ",rptFtr.FilterType\r\n" +
                                            ",rptFtr.FilterValue\r\n" +
                                        "FROM\r\n" +
                                            "CustomReport rpt LEFT OUTER JOIN ReportFilter rptFtr ON\r\n" +
                                            "rpt.ID = rptFtr.ReportID\r\n" +
                                        "WHERE\r\n" +
                                            "rpt.UserID = @UserID";

            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;
                this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, userID.ToString());

                // One row comes back per report-filter pair. An empty result gives whatever the
                // helper returns for no rows.
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    return Helper.GetCustomReportsFromReader(reader);
                }
            }
        }
        
        #endregion

        #region IReportData methods

        /// <summary>
        ///     Updates/Saves the specified Scheduled report
        /// </summary>
        /// <param name="report">The specified report</param>
        /// <returns>True if successful; otherwise, false.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if report is null.</exception>
        /// <exception cref="System.ServiceModel.FaultException{DuplicateReportNameException}">thrown if report display name already exists</exception>
        public bool SaveScheduledReport(ScheduledReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            // The name lookup inner-joins ScheduledReportEmailAction, so only scheduled reports
            // that have an email action row take part in the duplicate-name check. Like the custom
            // report check, it does not filter by user.
            ScheduledReport toCompareReport = GetScheduledReport(report.DisplayName);
            bool exists = ScheduledReportExists(report.ID);

            if (toCompareReport != null)
            {
                // This follows the same rule as custom reports: a name held by another report, or
                // any name clash on a new report, raises a DuplicateReportNameException wrapped in
                // a WCF FaultException so it reaches the client as a typed fault.
                if (exists && toCompareReport.ID != report.ID || !exists)
                {
                    var ex = new DuplicateReportNameException("Report name already exists.");
                    throw new FaultException<DuplicateReportNameException>(ex);
                }
            }
            if (!exists)
            {
                return CreateScheduledReport(report);
            }
            return UpdateScheduledReport(report);
        }

        /// <summary>
        /// Deletes the specified reports
        /// </summary>
        /// <param name="reportIDs">The IDs of the reports to be deleted</param>
        /// <returns>Dictionary containing report IDs and deletion status</returns>
        public IDictionary<Guid, bool> DeleteScheduledReports(Guid[] reportIDs)
        {
            IDictionary<Guid, bool> dicScheduledReportsDeletionResult = new Dictionary<Guid, bool>();
            // Each ID gets its own transaction, as for custom reports. Duplicate IDs in the array
            // throw on Add, and a null array throws on enumeration.
            foreach (Guid reportId in reportIDs)
            {
                var bResult = DeleteScheduledReport(reportId);
                dicScheduledReportsDeletionResult.Add(reportId, bResult);
            }
            return dicScheduledReportsDeletionResult;
        }

        /// <summary>
        /// Deletes the specified Scheduled Report 
        /// </summary>
        /// <param name="reportID">The ID of the report to be deleted</param>
        /// <returns>True if sucessful; otherwise, false</returns>
        public bool DeleteScheduledReport(Guid reportID)
        {
            string parameterPrefix = GetParameterPrefix();

            using (IDbTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    bool bSuccess = false;

                    bool b;

                    // First remove the report filters
                    b = this.DeleteReportFilters(reportID, transaction);
                    // Filters, then email actions, then the report itself are deleted inside one
                    // transaction. If any step returns false, the method returns false and nothing
                    // is committed.
                    if (b)
                    {
                        bool c = this.DeleteEmailAction(reportID, transaction);
                        if (c)
                        {
                            // Remove Scheduled Report
                            var b2 = this.DeleteScheduledReport(reportID, transaction);

                            bSuccess = b && b2;
                            if (bSuccess)
                            {
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                            }
                        }                        
                    }
                    return bSuccess;
                }
                catch
                {
                    // This rolls back before rethrowing so the caller sees the original exception
                    // and no partial delete remains.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes the scheduled reports for the user
        /// </summary>
        /// <param name="userID">The ID of the user</param>        
        public void DeleteUserScheduledReports(Guid userID)
        {            
            string parameterPrefix = this.GetParameterPrefix();
            
            _log.Info("Deleting scheduled reports for user {0}", userID);
            
            using (IDbTransaction transaction = Connection.BeginTransaction())
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {                    
                    cmd.Transaction = transaction;

                    // Delete the report filters
                    cmd.CommandText = "DELETE FROM ReportFilter WHERE ID IN\r\n" +
                                                "(\r\n\t\t\t\t\t\t\t\t" +
                                                "SELECT\r\n\t\t\t\t\t\t\t\t\t" +
                                                "rptFilter.ID\r\n\t\t\t\t\t\t\t" +
                                                "FROM\r\n\t\t\t\t\t\t\t\t\t" +
                                                "ScheduledReport rpt INNER JOIN ReportFilter rptFilter ON\r\n\t\t\t\t\t\t\t\t\t" +
                                                "rpt.ID = rptFilter.ReportID\r\n\t\t\t\t\t\t\t" +
                                                "WHERE\r\n\t\t\t\t\t\t\t\t\t" +
                                                "rpt.UserID = @UserID\r\n\t\t\t\t\t\t\t" +
                                                ")";    

                    cmd.CommandType = CommandType.Text;
                    this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, userID.ToString());
                    Execute(cmd);
                }
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    cmd.Transaction = transaction;

                    // Delete the actions
                    cmd.CommandText = "DELETE FROM ScheduledReportEmailAction WHERE ID IN\r\n" +
                                                "(\r\n\t\t\t\t\t\t\t\t" +
                                                "SELECT\r\n\t\t\t\t\t\t\t\t\t" +
                                                "action.ID\r\n\t\t\t\t\t\t\t" +
                                                "FROM\r\n\t\t\t\t\t\t\t\t\t" +
                                                "ScheduledReport rpt INNER JOIN ScheduledReportEmailAction action ON\r\n\t\t\t\t\t\t\t\t\t" +
                                                "rpt.ID = action.ScheduledReportID\r\n\t\t\t\t\t\t\t" +
                                                "WHERE\r\n\t\t\t\t\t\t\t\t\t" +
                                                "rpt.UserID = @UserID\r\n\t\t\t\t\t\t\t" +
                                                ")";    

                    cmd.CommandType = CommandType.Text;
                    this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, userID.ToString());
                    Execute(cmd);
                }

                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    cmd.Transaction = transaction;

                    //Delete the scheduled report
                    cmd.CommandText = "DELETE FROM ScheduledReport WHERE UserID = @UserID";                    
                    cmd.CommandType = CommandType.Text;
                    this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, userID.ToString());
                    Execute(cmd);
                }

                // Filters, actions and reports for the user commit as one unit. On an exception
                // nothing is committed.
                transaction.Commit();

                _log.InfoFormat("Succesfully deleted scheduled reports for user {0}", userID);
            }            
        }

        /// <summary>
        ///     Gets the Scheduled Report by it's ID.
        /// </summary>
        /// <param name="reportID">The Scheduled Report ID.</param>
        /// <returns>Returns the specified scheduled report object. returns null if none is found.</returns>
        public ScheduledReport GetScheduledReportByID(Guid reportID)
        {
            const string query =            "SELECT\r\n" +
                                            " schRep.ID\r\n" +
                                            ",schRep.UserID\r\n" +
                                            ",schRep.ReportType\r\n" +
                                            ",schRep.DisplayName\r\n" +
                                            ",schRep.Description\r\n" +                                            
                                            ",schRep.Scope\r\n" +
                                            ",schRep.ScopeStartDate\r\n" +
                                            ",schRep.ScopeEndDate\r\n" +
                                            ",schRep.ExportFormat\r\n" +
                                            ",schRep.Enabled\r\n" +
                                            ",schRep.Frequency\r\n" +
                                            ",schRep.StartDate\r\n" +
                                            ",schRep.DateCreated\r\n" +
                                            ",schRep.DateModified\r\n" +
                                            ",rptFtr.ID as ReportFilterID\r\n" +
                                            ",rptFtr.FilterType\r\n" +
                                            ",rptFtr.FilterValue\r\n" +
                                            ",emailAction.ID as EmailActionID\r\n" +
                                            ",emailAction.ScheduledReportID\r\n" +
                                            ",emailAction.EmailTo\r\n" +
                                            ",emailAction.CultureID\r\n" +
                                            ",emailAction.UICultureID\r\n" +
                                            ",emailAction.UtcOffset\r\n" +
                                            ",emailAction.DateCreated as EmailActionDateCreated\r\n" +
                                            ",emailAction.DateModified as EmailActionDateModified\r\n" +
                                        "FROM\r\n" +
                                            "ScheduledReport schRep INNER JOIN ScheduledReportEmailAction emailAction ON\r\n" +
                                            "schRep.ID = emailAction.ScheduledReportID\r\n" +
                                            "\r\n" + 
                                            "LEFT OUTER JOIN ReportFilter rptFtr ON\r\n" +
                                            "schRep.ID = rptFtr.ReportID\r\n" +
                                        "WHERE\r\n" +
                                            "schRep.ID = @ID";

            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;                                
                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, reportID.ToString());

                // The first report built from the rows is returned, or null if the ID is unknown
                // or the report has no email action.
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    return Helper.GetScheduledReportsFromReader(reader).FirstOrDefault();
                }
            }
        }

        /// <summary>
        ///     Retrieves the Scheduled report's for the specified user.
        /// </summary>
        /// <param name="userID">The user ID.</param>
        /// <returns>All reports for the user, may return empty</returns>
        public IList<ScheduledReport> GetAllUserScheduledReports(Guid userID)
        {
            // This uses the same join shape as the lookup by ID, so the user's scheduled reports
            // without an email action are left out.
            const string query =
                                       "SELECT\r\n" +
                                            " schRep.ID\r\n" +
                                            ",schRep.UserID\r\n" +
                                            ",schRep.ReportType\r\n" +
                                            ",schRep.DisplayName\r\n" +
                                            ",schRep.Description\r\n" +                                            
                                            ",schRep.Scope\r\n" +
                                            ",schRep.ScopeStartDate\r\n" +
                                            ",schRep.ScopeEndDate\r\n" +
                                            ",schRep.ExportFormat\r\n" +
                                            ",schRep.Enabled\r\n" +
                                            ",schRep.Frequency\r\n" +
                                            ",schRep.StartDate\r\n" +
                                            ",schRep.DateCreated\r\n" +
                                            ",schRep.DateModified\r\n" +
                                            ",rptFtr.ID as ReportFilterID\r\n" +
                                            ",rptFtr.FilterType\r\n" +
                                            ",rptFtr.FilterValue\r\n" +
                                            ",emailAction.ID as EmailActionID\r\n" +
                                            ",emailAction.ScheduledReportID\r\n" +
                                            ",emailAction.EmailTo\r\n" +
                                            ",emailAction.CultureID\r\n" +
                                            ",emailAction.UICultureID\r\n" +
                                            ",emailAction.UtcOffset\r\n" +
                                            ",emailAction.DateCreated as EmailActionDateCreated\r\n" +
                                            ",emailAction.DateModified as EmailActionDateModified\r\n" +
                                        "FROM\r\n" +
                                            "ScheduledReport schRep INNER JOIN ScheduledReportEmailAction emailAction ON\r\n" +
                                            "schRep.ID = emailAction.ScheduledReportID\r\n" +
                                            "\r\n" + 
                                            "LEFT OUTER JOIN ReportFilter rptFtr ON\r\n" +
                                            "schRep.ID = rptFtr.ReportID\r\n" +
                                        "WHERE\r\n" +
                                            "schRep.UserID = @UserID";

            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;
                this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, userID.ToString());

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    return Helper.GetScheduledReportsFromReader(reader);
                }
            }
        }

        /// <summary>
        ///     Retrieves the Scheduled report's.
        /// </summary>        
        /// <returns>All reports, may return empty</returns>
        public IList<ScheduledReport> GetAllScheduledReports()
        {
            // Only these five columns are selected, across all users, so the reports built here
            // carry only ID, name, enabled flag, frequency and start date from the store.
            const string query =
                                       "SELECT\r\n" +
                                            " ID\r\n" +                                            
                                            ",DisplayName\r\n" +
                                            ",Enabled\r\n" +                                            
                                            ",Frequency\r\n" +
                                            ",StartDate\r\n" +                                        
                                        "FROM\r\n" +
                                            "ScheduledReport";            

            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;                

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    return Helper.GetScheduledReportsFromReader(reader);
                }
            }
        }

        /// <summary>
        /// Gets the total Custom and Scheduled reports for the specified user
        /// </summary>
        /// <param name="userID">The user ID.</param>
        /// <returns>ReportsCount object containing custom and scheduled reports count</returns>
        public ReportsCount GetReportsCount(Guid userID)
        {            
            // Each subquery is a single-row aggregate, and listing both in FROM cross-joins them.
            // The result is always exactly one row carrying both counts, for example
            // ScheduledTotal 3 and CustomTotal 5.
            const string query =            "SELECT * FROM\r\n" +
                                            "(\r\n" +
                                                "SELECT count(*) as ScheduledTotal FROM ScheduledReport WHERE UserID = @UserID\r\n" +
                                            "),\r\n" +
                                            "(\r\n" +
                                                "SELECT count(*) as CustomTotal FROM CustomReport WHERE UserID = @UserID\r\n" +
                                            ")";

            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;                
                this.AddCommandParameter(cmd, parameterPrefix + "UserID" , DbType.String, userID.ToString());
                
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    ReportsCount ReportsCount = new ReportsCount();

                    int fieldOrdinal = reader.GetOrdinal("ScheduledTotal");
                    int fieldOrdinal2 = reader.GetOrdinal("CustomTotal");
                    // A single row is expected. If none is read, both counts stay at the
                    // ReportsCount defaults.
                    while (reader.Read())
                    {
                        ReportsCount.Scheduled = reader.GetInt32(fieldOrdinal);                        
                        ReportsCount.Custom = reader.GetInt32(fieldOrdinal2);                        
                    }
                    return ReportsCount;
                }
            }
        }

        #endregion

        #region Helper methods for Custom reports
        
        /// <summary>
        ///     Gets the custom report.
        /// </summary>
        /// <param name="reportName">The Custom report name.</param>
        /// <returns>specified custom report object. returns null if none is found.</returns>
        private CustomReport GetCustomReport(string reportName)
        {
            const string query = "SELECT\r\n" +
                                            " ID\r\n" +
                                            ",UserID\r\n" +
                                            ",ReportType\r\n" +
                                            ",DisplayName\r\n" +
                                            ",Description\r\n" +                                            
                                            ",Scope\r\n" +
                                            ",ScopeStartDate\r\n" +
                                            ",ScopeEndDate\r\n" +
                                            ",ExportFormat\r\n" +                                            
                                            ",DateCreated\r\n" +
                                            ",DateModified\r\n" +                                            
                                        "FROM CustomReport WHERE DisplayName = @DisplayName";

            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;                
                this.AddCommandParameter(cmd, parameterPrefix + "DisplayName" , DbType.String, reportName);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    return Helper.GetCustomReportsFromReader(reader).FirstOrDefault();
                }
            }

        }
        
        /// <summary>
        ///     Determines whether the Custom report exists.
        /// </summary>
        /// <param name="reportID">The report ID.</param>
        /// <returns>True if report exists; otherwise, false.</returns>
        private bool CustomReportExists(Guid reportID)
        {
            const string query = "SELECT count(*) FROM CustomReport WHERE ID = @ID";
            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;
                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, reportID.ToString());
                object result = cmd.ExecuteScalar();
                // The scalar is parsed through ToString so that either a 32-bit or a 64-bit count
                // from the provider is accepted. Any count above zero means the ID is present.
                return result != null && int.Parse(result.ToString()) > 0;
            }
        }

        /// <summary>
        /// Add Custom report and its filters
        /// </summary>
        /// <param name="report">The Custom report.</param>
        /// <returns>True if succesful; otherwise, false</returns>
        private bool CreateCustomReport(CustomReport report)
        {            
            if(report == null)
            {
                throw new ArgumentNullException("report");
            }

            string parameterPrefix = GetParameterPrefix();

            // The report row is inserted before its filters, inside one transaction, so filters
            // are never committed without their report.
            using (IDbTransaction transaction = Connection.BeginTransaction())
            {
                try
                {                    
                    bool bSuccess = true;                    

                    bool b;

                    // Save Custom Report First.
                    bSuccess = b = this.CreateCustomReport(report, transaction);
                    if (b)
                    {
                        // Now save the report's filter
                        var b3 = this.ProcessReportFilters(new List<Guid>(), report, transaction);

                        bSuccess = b && b3;
                        if (bSuccess)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                    return bSuccess;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        ///     Updates the specified Custom report.
        /// </summary>
        /// <param name="report">The Custom report.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        private bool UpdateCustomReport(CustomReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }            

            // The report update and the filter reconciliation commit together. An exception rolls
            // both back and is rethrown.
            using (IDbTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    bool bSuccess = false;

                    bool b;
                    
                    // update Custom Report First.
                    b = this.UpdateCustomReport(report, transaction);
                    if (b)
                    {
                        // get the reports filter ids
                        IList<Guid> filterIDs = this.GetReportFilterIDs(report.ID, transaction);
                        
                        var b3 = this.ProcessReportFilters(filterIDs, report, transaction);

                        bSuccess = b && b3;

                        if (bSuccess)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                    return bSuccess;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }
        #endregion

        #region Helper methods for Scheduled reports
        
        /// <summary>
        ///     Gets the Schedule.
        /// </summary>
        /// <param name="reportName">Name of the Scheduled report</param>
        /// <returns>specified schedule. returns null if none are found.</returns>
        private ScheduledReport GetScheduledReport(string reportName)
        {
            const string query =            "SELECT\r\n" +
                                            " schRep.ID\r\n" +
                                            ",schRep.UserID\r\n" +
                                            ",schRep.ReportType\r\n" +
                                            ",schRep.DisplayName\r\n" +
                                            ",schRep.Description\r\n" +                                            
                                            ",schRep.Scope\r\n" +
                                            ",schRep.ScopeStartDate\r\n" +
                                            ",schRep.ScopeEndDate\r\n" +
                                            ",schRep.ExportFormat\r\n" +
                                            ",schRep.Enabled\r\n" +
                                            ",schRep.Frequency\r\n" +
                                            ",schRep.StartDate\r\n" +
                                            ",schRep.DateCreated\r\n" +
                                            ",schRep.DateModified\r\n" +
                                            ",emailAction.ID as EmailActionID\r\n" +
                                            ",emailAction.ScheduledReportID\r\n" +
                                            ",emailAction.EmailTo\r\n" +                                            
                                            ",emailAction.DateCreated as EmailActionDateCreated\r\n" +
                                            ",emailAction.DateModified as EmailActionDateModified\r\n" +
                                        "FROM\r\n" +
                                            "ScheduledReport schRep INNER JOIN ScheduledReportEmailAction emailAction ON\r\n" +
                                            "schRep.ID = emailAction.ScheduledReportID\r\n" +
                                        "WHERE\r\n" +
                                            "schRep.DisplayName = @DisplayName";

            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;                
                this.AddCommandParameter(cmd, parameterPrefix + "DisplayName", DbType.String, reportName);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    return Helper.GetScheduledReportsFromReader(reader).FirstOrDefault();
                }
            }
        }

        /// <summary>
        ///     Determines whether the Scheduled Report exists.
        /// </summary>
        /// <param name="reportID">The schedule ID.</param>
        /// <returns>True if report exists; otherwise, false.</returns>
        private bool ScheduledReportExists(Guid reportID)
        {
            const string query = "SELECT count(*) FROM ScheduledReport WHERE ID = @ID";
            string parameterPrefix = this.GetParameterPrefix();

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;
                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, reportID.ToString());
                object result = cmd.ExecuteScalar();
                // Existence is by ID only. A null scalar is treated as absent.
                return result != null && int.Parse(result.ToString()) > 0;
            }
        }

        /// <summary>
        /// Add Report and its filters and email actions
        /// </summary>
        /// <param name="report">The Scheduled Report.</param>
        /// <returns>True if succesful; otherwise, false</returns>
        private bool CreateScheduledReport(ScheduledReport report)
        {            
            if(report == null)
            {
                throw new ArgumentNullException("report");
            }

            string parameterPrefix = GetParameterPrefix();

            // The report, its email action and its filters are written in that order within one
            // transaction. Any false result rolls everything back.
            using (IDbTransaction transaction = Connection.BeginTransaction())
            {
                try
                {                    
                    bool bSuccess = true;                    

                    bool b;

                    // Save Report First.
                    bSuccess = b = this.CreateScheduledReport(report, transaction);
                    if (b)
                    {
                        // Now save the report's action
                        var b2 = bSuccess = this.CreateEmailAction(report.Action, transaction);

                        if (b2)
                        {
                            // now save the report's filter
                            var b3 = this.ProcessReportFilters(new List<Guid>(), report, transaction);

                            bSuccess = b && b2 && b3;
                            if (bSuccess)
                            {
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                            }
                        }
                    }
                    return bSuccess;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        ///     Updates the specified Scheduled Report .
        /// </summary>
        /// <param name="report">The Scheduled Report.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        private bool UpdateScheduledReport(ScheduledReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }
            
            // make sure the Action reflets the correct data 
            report.Action.ID = GetScheduledReportByID(report.ID).Action.ID;

            using (IDbTransaction transaction = Connection.BeginTransaction())
            {
                try
                {                    
                    bool bSuccess = false;

                    bool b;

                    // Save Report First.
                    b = this.UpdateScheduledReport(report, transaction);
                    if (b)
                    {
                        // Now save the report's action
                        var b2 = this.UpdateEmailAction(report.Action, transaction);
                        if (b2)
                        {   
                            // get the reports filter ids
                            IList<Guid> filterIDs = this.GetReportFilterIDs(report.ID, transaction);
                            
                            var b3 = this.ProcessReportFilters(filterIDs, report, transaction);

                            bSuccess = b && b2 && b3;

                            if (bSuccess)
                            {
                                transaction.Commit();
                            }
                            else
                            {
                                transaction.Rollback();
                            }
                        }
                    }
                    return bSuccess;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region Shared helper methods (Both Custom and Scheduled Reports)
        
        /// <summary>
        /// inserts the custom report information
        /// </summary>
        /// <param name="report">The custom report that should be inserted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>true if the report was inserted false otherwise</returns>
        private bool CreateCustomReport(CustomReport report, IDbTransaction transaction)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            string parameterPrefix = this.GetParameterPrefix();

            // Dates stay null when the scope has no date range, and are then stored as null in
            // ScopeStartDate and ScopeEndDate.
            DateTime? dateFrom = null;
            DateTime? dateTo = null;

            // Only a scope with a date range supplies dates. Otherwise both stay null.
            if (report.Scope.DateRange != null)
            {
                dateFrom = report.Scope.DateRange.DateFrom;
                dateTo = report.Scope.DateRange.DateTo;
            }

            const string sql =  "INSERT INTO CustomReport\r\n" +
                                            "(\r\n" +
                                            " ID\r\n" +
                                            ",UserID\r\n" +
                                            ",ReportType\r\n" +
                                            ",DisplayName \r\n" +
                                            ",Description\r\n" +
                                            ",Scope\r\n" +                                            
                                            ",ScopeStartDate\r\n" +
                                            ",ScopeEndDate\r\n" +
                                            ",ExportFormat\r\n" +
                                            ",DateCreated\r\n" +
                                            ")\r\n" +
                                            "VALUES\r\n" +
                                            "(\r\n" +
                                            " @ID\r\n" +
                                            ",@UserID\r\n" +
                                            ",@ReportType\r\n" +
                                            ",@DisplayName\r\n" +
                                            ",@Description\r\n" +                                            
                                            ",@Scope\r\n" +
                                            ",@ScopeStartDate\r\n" +
                                            ",@ScopeEndDate\r\n" +
                                            ",@ExportFormat\r\n" +
                                            ",@DateCreated\r\n" +                                            
                                            ");";
                                            
            bool bSuccess;

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                // Report and user IDs are stored as strings from Guid.ToString(). Every lookup
                // compares against the same text form, so a different format would stop rows from
                // matching.
                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, report.ID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, report.UserID.ToString());
                // Enums are stored as their integer values, so renumbering ReportType, ScopeType
                // or ReportExportFormat changes the meaning of rows already stored.
                this.AddCommandParameter(cmd, parameterPrefix + "ReportType", DbType.Int32, (int)report.ReportType);
                this.AddCommandParameter(cmd, parameterPrefix + "DisplayName", DbType.String, report.DisplayName);
                this.AddCommandParameter(cmd, parameterPrefix + "Description", DbType.String, report.Description);
                this.AddCommandParameter(cmd, parameterPrefix + "Scope", DbType.Int32, (int)report.Scope.Type);
                this.AddCommandParameter(cmd, parameterPrefix + "ScopeStartDate", DbType.DateTime, dateFrom);
                this.AddCommandParameter(cmd, parameterPrefix + "ScopeEndDate", DbType.DateTime, dateTo);
                this.AddCommandParameter(cmd, parameterPrefix + "ExportFormat", DbType.Int32, (int)report.ExportFormat);
                // DateCreated is set only on insert, in UTC. DateModified is left unset here and
                // is only written by the update path.
                this.AddCommandParameter(cmd, parameterPrefix + "DateCreated", DbType.DateTime, DateTime.UtcNow);                

                bSuccess = Execute(cmd);

            }
            return bSuccess;
        }

        /// <summary>
        /// updates the custom report
        /// </summary>
        /// <param name="report">The custom report to be updated</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>true if the update was successful false otherwise</returns>
        private bool UpdateCustomReport(CustomReport report, IDbTransaction transaction)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            string parameterPrefix = this.GetParameterPrefix();

            DateTime? dateFrom = null;
            DateTime? dateTo = null;

            // This uses the same date handling as insert: no date range means null dates overwrite
            // the stored ones.
            if (report.Scope.DateRange != null)
            {
                dateFrom = report.Scope.DateRange.DateFrom;
                dateTo = report.Scope.DateRange.DateTo;
            }

            const string sql =      "UPDATE CustomReport\r\n" +
                                    "SET\r\n " +
                                            " UserID = @UserID\r\n" +
                                            ",ReportType = @ReportType\r\n" +
                                            ",DisplayName = @DisplayName\r\n" +
                                            ",Description = @Description\r\n" +                                            
                                            ",Scope = @Scope\r\n" +
                                            ",ScopeStartDate = @ScopeStartDate\r\n" +
                                            ",ScopeEndDate = @ScopeEndDate\r\n" +
                                            ",ExportFormat = @ExportFormat\r\n" +                                            
                                            ",DateModified = @DateModified\r\n" +                                            
                                            "where\r\n" +
                                            "ID = @ID";

            bool bSuccess;

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                // The WHERE clause matches on ID. When no row matches, the result depends on what
                // Execute reports for zero affected rows.
                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, report.ID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, report.UserID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "ReportType", DbType.Int32, (int)report.ReportType);
                this.AddCommandParameter(cmd, parameterPrefix + "DisplayName", DbType.String, report.DisplayName);
                this.AddCommandParameter(cmd, parameterPrefix + "Description", DbType.String, report.Description);
                this.AddCommandParameter(cmd, parameterPrefix + "Scope", DbType.Int32, (int)report.Scope.Type);
                this.AddCommandParameter(cmd, parameterPrefix + "ScopeStartDate", DbType.DateTime, dateFrom);
                this.AddCommandParameter(cmd, parameterPrefix + "ScopeEndDate", DbType.DateTime, dateTo);
                this.AddCommandParameter(cmd, parameterPrefix + "ExportFormat", DbType.Int32, (int)report.ExportFormat);
                // Only DateModified is written on update, in UTC. DateCreated keeps its inserted
                // value.
                this.AddCommandParameter(cmd, parameterPrefix + "DateModified", DbType.DateTime, DateTime.UtcNow);

                bSuccess = Execute(cmd);
            }

            return bSuccess;
        }

        /// <summary>
        /// deletes the specified custom report
        /// </summary>
        /// <param name="reportID">The ID of the custom report that should be deleted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>true if the report was deleted false otherwise</returns>
        private bool DeleteCustomReport(Guid reportID, IDbTransaction transaction)
        {
            string parameterPrefix = this.GetParameterPrefix();

            const string query = "DELETE FROM CustomReport WHERE ID = @ID";

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, reportID.ToString());

                return Execute(cmd);
            }
        }

        /// <summary>
        ///     Adds the scheduled report
        /// </summary>
        /// <param name="report">The scheduled report to be inserted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>True if successful; otherwise, false</returns>
        private bool CreateScheduledReport(ScheduledReport report, IDbTransaction transaction)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            string parameterPrefix = this.GetParameterPrefix();

            DateTime? dateFrom = null;
            DateTime? dateTo = null;

            // Dates are taken from the scope's range when present, and left null otherwise.
            if (report.Scope.DateRange != null)
            {
                dateFrom = report.Scope.DateRange.DateFrom;
                dateTo = report.Scope.DateRange.DateTo;
            }

            const string sql = "INSERT INTO ScheduledReport\r\n" +
                                            "(\r\n" +
                                            " ID\r\n" +
                                            ",UserID\r\n" +
                                            ",ReportType\r\n" +
                                            ",DisplayName \r\n" +
                                            ",Description\r\n" +                                            
                                            ",Scope\r\n" +                                            
                                            ",ScopeStartDate\r\n" +
                                            ",ScopeEndDate\r\n" +
                                            ",ExportFormat\r\n" +                                            
                                            ",Enabled\r\n" +
                                            ",Frequency\r\n" +
                                            ",StartDate\r\n" +
                                            ",DateCreated\r\n" +                                            
                                            ")\r\n" +
                                            "VALUES\r\n" +
                                            "(\r\n" +
                                            " @ID\r\n" +
                                            ",@UserID\r\n" +
                                            ",@ReportType\r\n" +
                                            ",@DisplayName\r\n" +
                                            ",@Description\r\n" +                                            
                                            ",@Scope\r\n" +
                                            ",@ScopeStartDate\r\n" +
                                            ",@ScopeEndDate\r\n" +
                                            ",@ExportFormat\r\n" +                                            
                                            ",@Enabled\r\n" +
                                            ",@Frequency\r\n" +
                                            ",@StartDate\r\n" +
                                            ",@DateCreated\r\n" +   
                                            ")";

            bool bSuccess;

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, report.ID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, report.UserID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "ReportType", DbType.Int32, (int)report.ReportType);
                this.AddCommandParameter(cmd, parameterPrefix + "DisplayName", DbType.String, report.DisplayName);
                this.AddCommandParameter(cmd, parameterPrefix + "Description", DbType.String, report.Description);
                this.AddCommandParameter(cmd, parameterPrefix + "Scope", DbType.Int32, (int)report.Scope.Type);
                this.AddCommandParameter(cmd, parameterPrefix + "ScopeStartDate", DbType.DateTime, dateFrom);
                this.AddCommandParameter(cmd, parameterPrefix + "ScopeEndDate", DbType.DateTime, dateTo);
                this.AddCommandParameter(cmd, parameterPrefix + "ExportFormat", DbType.Int32, (int)report.ExportFormat);
                // The boolean is stored as an integer: 1 for true, 0 for false.
                this.AddCommandParameter(cmd, parameterPrefix + "Enabled", DbType.Int32, Convert.ToInt32(report.Enabled));
                this.AddCommandParameter(cmd, parameterPrefix + "Frequency", DbType.Int32, (int)report.Frequency);
                // StartDate is passed as given, with no UTC conversion, unlike the DateCreated and
                // DateModified stamps.
                this.AddCommandParameter(cmd, parameterPrefix + "StartDate", DbType.DateTime, report.StartDate);
                this.AddCommandParameter(cmd, parameterPrefix + "DateCreated", DbType.DateTime, DateTime.UtcNow);                

                bSuccess = Execute(cmd);
            }
            return bSuccess;
        }

        /// <summary>
        ///     Updates the scheduled report
        /// </summary>
        /// <param name="report">The scheduled report to be updated</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>True if successful; otherwise, false</returns>
        private bool UpdateScheduledReport(ScheduledReport report, IDbTransaction transaction)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }               
            
            string parameterPrefix = this.GetParameterPrefix();

            DateTime? dateFrom = null;
            DateTime? dateTo = null;

            // Updating with no date range clears any stored scope dates.
            if (report.Scope.DateRange != null)
            {
                dateFrom = report.Scope.DateRange.DateFrom;
                dateTo = report.Scope.DateRange.DateTo;
            }

            const string sql =      "UPDATE ScheduledReport\r\n" +
                                    "SET\r\n " +
                                            " UserID = @UserID\r\n" +
                                            ",ReportType = @ReportType\r\n" +
                                            ",DisplayName = @DisplayName\r\n" +
                                            ",Description = @Description\r\n" +                                            
                                            ",Scope = @Scope\r\n" +
                                            ",ScopeStartDate = @ScopeStartDate\r\n" +
                                            ",ScopeEndDate = @ScopeEndDate\r\n" +
                                            ",ExportFormat = @ExportFormat\r\n" +                                            
                                            ",Enabled = @Enabled\r\n" +
                                            ",Frequency = @Frequency\r\n" +
                                            ",StartDate = @StartDate\r\n" +                                            
                                            ",DateModified = @DateModified\r\n" +                                                                                        
                                            "where\r\n" +
                                            "ID = @ID";

            bool bSuccess;

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, report.ID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "UserID", DbType.String, report.UserID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "ReportType", DbType.Int32, (int)report.ReportType);
                this.AddCommandParameter(cmd, parameterPrefix + "DisplayName", DbType.String, report.DisplayName);
                this.AddCommandParameter(cmd, parameterPrefix + "Description", DbType.String, report.Description);
                this.AddCommandParameter(cmd, parameterPrefix + "Scope", DbType.Int32, (int)report.Scope.Type);
                this.AddCommandParameter(cmd, parameterPrefix + "ScopeStartDate", DbType.DateTime, dateFrom);
                this.AddCommandParameter(cmd, parameterPrefix + "ScopeEndDate", DbType.DateTime, dateTo);
                this.AddCommandParameter(cmd, parameterPrefix + "ExportFormat", DbType.Int32, (int)report.ExportFormat);
                this.AddCommandParameter(cmd, parameterPrefix + "Enabled", DbType.Int32, Convert.ToInt32(report.Enabled));
                this.AddCommandParameter(cmd, parameterPrefix + "Frequency", DbType.Int32, (int)report.Frequency);
                this.AddCommandParameter(cmd, parameterPrefix + "StartDate", DbType.DateTime, report.StartDate);
                this.AddCommandParameter(cmd, parameterPrefix + "DateModified", DbType.DateTime, DateTime.UtcNow);

                bSuccess = Execute(cmd);
            }

            return bSuccess;
        }

        /// <summary>
        /// deletes the specified scheduled report
        /// </summary>
        /// <param name="reportID">The ID of the scheduled report that should be deleted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>true if the report was deleted false otherwise</returns>
        private bool DeleteScheduledReport(Guid reportID, IDbTransaction transaction)
        {
            string parameterPrefix = this.GetParameterPrefix();

            const string query = "DELETE FROM ScheduledReport WHERE ID = @ID";

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, reportID.ToString());

                return Execute(cmd);
            }
        }

        /// <summary>
        ///     Adds the report filter
        /// </summary>
        /// <param name="reportFilter">The report filter to be inserted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>True if successful; otherwise, false</returns>
        private bool CreateReportFilter(ReportFilter reportFilter, IDbTransaction transaction)
        {
            if (reportFilter == null)
            {
                throw new ArgumentNullException("reportFilters");
            }

            string parameterPrefix = this.GetParameterPrefix();

            const string sql = "INSERT INTO ReportFilter\r\n" +
                                            "(\r\n" +
                                            " ID\r\n" +
                                            ",ReportID\r\n" +                                            
                                            ",FilterType\r\n" +
                                            ",FilterValue\r\n" +                                            
                                            ")\r\n" +
                                            "VALUES\r\n" +
                                            "(\r\n" +
                                            " @ID\r\n" +
                                            ",@ReportID\r\n" +                                            
                                            ",@FilterType\r\n" +
                                            ",@FilterValue\r\n" +                                            
                                            ");";

            bool bSuccess;

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, reportFilter.ID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "ReportID", DbType.String, reportFilter.ReportID.ToString());
                // FilterType and FilterValue are stored as strings exactly as held on the filter.
                this.AddCommandParameter(cmd, parameterPrefix + "FilterType", DbType.String, reportFilter.FilterType);
                this.AddCommandParameter(cmd, parameterPrefix + "FilterValue", DbType.String, reportFilter.FilterValue);

                bSuccess = Execute(cmd);
            }
            return bSuccess;
        }

        /// <summary>
        ///     Updates the report filter
        /// </summary>
        /// <param name="reportFilter">The report filter to be updated</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>True if successful; otherwise, false</returns>
        private bool UpdateReportFilter(ReportFilter reportFilter, IDbTransaction transaction)
        {
            if (reportFilter == null)
            {
                throw new ArgumentNullException("reportFilters");
            }            
            
            string parameterPrefix = this.GetParameterPrefix();

            // The update matches on filter ID and may also change the ReportID the filter belongs
            // to.
            const string sql = @"Update ReportFilter
                                                SET
                                                     ReportID = @ReportID
                                                    ,FilterType = @FilterType
                                                    ,FilterValue = @FilterValue
                                                WHERE
                                                    ID = @ID";

            bool bSuccess;

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, reportFilter.ID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "ReportID", DbType.String, reportFilter.ReportID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "FilterType", DbType.String, reportFilter.FilterType);
                this.AddCommandParameter(cmd, parameterPrefix + "FilterValue", DbType.String, reportFilter.FilterValue);

                bSuccess = Execute(cmd);
            }

            return bSuccess;
        }

        /// <summary>
        /// Deletes the report's filters one by one; after a failed delete the rest are skipped.
        /// </summary>
        /// <param name="reportID">The ID of the report whose filters are deleted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>true if every filter was deleted false otherwise</returns>
        private bool DeleteReportFilters(Guid reportID, IDbTransaction transaction)
        {
            bool b = true;
            foreach (Guid filterId in this.GetReportFilterIDs(reportID, transaction))
            {
                b = b && this.DeleteReportFilter(filterId, transaction);
            }
            return b;
        }

        /// <summary>
        /// deletes the report filter of either a CustomReport or ScheduledReport
        /// </summary>
        /// <param name="filterId">The ID of the report filter to be deleted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>true if the report filter was deleted false otherwise</returns>
        private bool DeleteReportFilter(Guid filterId, IDbTransaction transaction)
        {
            string parameterPrefix = this.GetParameterPrefix();

            const string query = "DELETE FROM ReportFilter WHERE ID = @ID";

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, filterId.ToString());

                return Execute(cmd);
            }
        }

        
        /// <summary>
        ///     Adds the scheduled report action
        /// </summary>
        /// <param name="action">The email action to be inserted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>True if successful; otherwise, false</returns>
        private bool CreateEmailAction(ScheduledReportEmailAction action, IDbTransaction transaction)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            string parameterPrefix = this.GetParameterPrefix();

            const string sql = "INSERT INTO ScheduledReportEmailAction\r\n" +
                                            "(\r\n" +
                                            " ID\r\n" +
                                            ",ScheduledReportID\r\n" +
                                            ",EmailTo\r\n" +                
                                            ",CultureID\r\n" +
                                            ",UICultureID\r\n" +
                                            ",UtcOffset\r\n" +
                                            ",DateCreated\r\n" +                                            
                                            ")\r\n" +
                                            "VALUES\r\n" +
                                            "(\r\n" +
                                            " @ID\r\n" +
                                            ",@ScheduledReportID\r\n" +
                                            ",@EmailTo\r\n" +                                                                                        
                                            ",@CultureID\r\n" +
                                            ",@UICultureID\r\n" +
                                            ",@UtcOffset\r\n" +
                                            ",@DateCreated\r\n" +                                            
                                            ")";

            bool bSuccess;

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, action.ID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "ScheduledReportID", DbType.String, action.ScheduledReportID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "EmailTo", DbType.String, action.EmailTo);                
                // CultureID, UICultureID and UtcOffset are stored as integers with the action.
                this.AddCommandParameter(cmd, parameterPrefix + "CultureID", DbType.Int32, action.CultureID);
                this.AddCommandParameter(cmd, parameterPrefix + "UICultureID", DbType.Int32, action.UICultureID);
                this.AddCommandParameter(cmd, parameterPrefix + "UtcOffset", DbType.Int32, action.UtcOffset);
                // The creation stamp is taken in UTC at insert time.
                this.AddCommandParameter(cmd, parameterPrefix + "DateCreated", DbType.DateTime, DateTime.UtcNow);                

                bSuccess = Execute(cmd);
            }
            return bSuccess;
        }

        /// <summary>
        ///     Updates the scheduled report action
        /// </summary>
        /// <param name="action">The email action to be updated</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>True if successful; otherwise, false</returns>
        private bool UpdateEmailAction(ScheduledReportEmailAction action, IDbTransaction transaction)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }            
            
            string parameterPrefix = this.GetParameterPrefix();

            const string sql =  "UPDATE ScheduledReportEmailAction\r\n" +
                                            "SET\r\n " +
                                            " ScheduledReportID = @ScheduledReportID\r\n" +
                                            ",EmailTo = @EmailTo\r\n" +                                            
                                            ",CultureID = @CultureID\r\n" +
                                            ",UICultureID = @UICultureID\r\n" +
                                            ",UtcOffset = @UtcOffset\r\n" +
                                            ",DateModified = @DateModified\r\n" +                                            
                                            "where\r\n" +
                                            "ID = @ID";

            bool bSuccess;

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                this.AddCommandParameter(cmd, parameterPrefix + "ID", DbType.String, action.ID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "ScheduledReportID", DbType.String, action.ScheduledReportID.ToString());
                this.AddCommandParameter(cmd, parameterPrefix + "EmailTo", DbType.String, action.EmailTo);                
                this.AddCommandParameter(cmd, parameterPrefix + "CultureID", DbType.Int32, action.CultureID);
                this.AddCommandParameter(cmd, parameterPrefix + "UICultureID", DbType.Int32, action.UICultureID);
                this.AddCommandParameter(cmd, parameterPrefix + "UtcOffset", DbType.String, action.UtcOffset);                
                this.AddCommandParameter(cmd, parameterPrefix + "DateModified", DbType.DateTime, DateTime.UtcNow);

                bSuccess = Execute(cmd);

            }

            return bSuccess;
        }

        /// <summary>
        /// deletes the email actions for the report
        /// </summary>
        /// <param name="scheduledReportID">The ID of the scheduled report whose email actions that should be deleted</param>
        /// <param name="transaction">The transaction that will be wrapping the call</param>
        /// <returns>true if the email actions were deleted false otherwise</returns>
        private bool DeleteEmailAction(Guid scheduledReportID, IDbTransaction transaction)
        {
            string parameterPrefix = this.GetParameterPrefix();

            // This deletes every action of the scheduled report, matched by ScheduledReportID
            // rather than by action ID.
            const string query = "DELETE FROM ScheduledReportEmailAction WHERE ScheduledReportID = @ScheduledReportIDParam";

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = query;
                cmd.CommandType = CommandType.Text;

                // The parameter name differs from the column name, and the prefix from the
                // concrete connection is prepended as for the other commands.
                this.AddCommandParameter(cmd, parameterPrefix + "ScheduledReportIDParam", DbType.String, scheduledReportID.ToString());

                return Execute(cmd);
            }
        }
        
        /// <summary>
        ///     Adds or updates all report filters, can delete report filters that are not included
        /// </summary>
        /// <param name="existingReportFilterIDs">report filter ids for the report already found in the datastore</param>
        /// <param name="report">The Custom or Scheduled report</param>
        /// <param name="transaction">The Transaction.</param>
        /// <returns>True if successful; otherwise, false</returns>
        private bool ProcessReportFilters(IList<Guid> existingReportFilterIDs, CustomReport report, IDbTransaction transaction)
        {
            // Filters are reconciled against the IDs already stored. An ID not yet stored is
            // inserted, a known ID is updated, and a stored ID missing from the report is deleted.
            // For example, stored {A,B} and report {B,C} gives insert C, update B, delete A. On
            // create the stored list is empty, so every filter is inserted.
            if (existingReportFilterIDs == null)
            {
                throw new ArgumentNullException("existingReportFilterIDs");
            }

            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            
            bool bExists;
            bool bSuccess;        
            
            // Loop through each report filter in the Custom report.
            foreach (ReportFilter reportFilter in report.Filters)
            {
                // Matching is by filter ID only, so a filter with a new ID but the same type and
                // value is inserted as a separate row.
                bExists = existingReportFilterIDs.Contains(reportFilter.ID);
                if (!bExists)
                {
                    bSuccess = CreateReportFilter(reportFilter, transaction);
                    // The first failing step returns false at once. The caller then rolls back the
                    // whole transaction, so no partial filter set is kept.
                    if (!bSuccess)
                    {
                        return false;
                    }
                }
                else
                {
                    bSuccess = UpdateReportFilter(reportFilter, transaction);
                    if (!bSuccess)
                    {
                        return false;
                    }
                }                
                
            }


            // This snapshot of the wanted IDs drives the delete pass below. Deleting only after
            // all inserts and updates keeps a failure during insert or update from removing
            // anything.
            IList<Guid> reportFilterIDs = report.Filters.Select(x => x.ID).ToList();

            // Delete all unincluded report filters
            foreach (Guid id in existingReportFilterIDs)
            {                
                if (!reportFilterIDs.Contains(id))
                {
                    bSuccess = DeleteReportFilter(id, transaction);                    
                    if (!bSuccess)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// returns the list of report filters ids currently defined in the datastore for the specified report
        /// </summary>        
        /// <param name="reportID">the report ID for the report whose filter IDs we want</param>
        /// <param name="transaction">the transaction that will be wrapping this call</param>
        /// <returns>list of geuids that correspond to report filter ids, returns an empty list if none are found</returns>
        private IList<Guid> GetReportFilterIDs(Guid reportID, IDbTransaction transaction)
        {
            // An empty list is returned when the report has no filters.
            IList<Guid> reportFilterIDs = new List<Guid>();

            string parameterPrefix = this.GetParameterPrefix();

            const string sql = "SELECT ID FROM ReportFilter WHERE ReportID = @ReportID";

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                // This read runs inside the caller's transaction, so it sees the report as already
                // updated in the same unit of work.
                cmd.Transaction = transaction;
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;
                this.AddCommandParameter(cmd, parameterPrefix + "ReportID", DbType.String, reportID.ToString());

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Filter IDs are stored as text and converted back to Guid, so every
                        // stored ID must parse as a Guid.
                        reportFilterIDs.Add(reader.GetDBValue<string>("ID").ToGuid());
                    }
                }                
            }

            return reportFilterIDs;
        }
        #endregion

        #region abstract methods

        /// <summary>
        ///     Gets the parameter prefix.
        /// </summary>
        /// <returns>The prefix prepended to command parameter names.</returns>
        protected abstract string GetParameterPrefix();

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <returns>True if successful; otherwise, false.</returns>
        protected abstract bool Execute(IDbCommand command);

        #endregion

        #region IUserSettingsData Members


        /// <summary>
        /// Save a user settings object
        /// </summary>
        /// <param name="settings">the user settings object to save</param>
        /// <returns>returns true if the user settings object was saved false otherwise</returns>
        public bool SaveUserSettings(UserSettings settings)
        {
            // A null argument is logged and reported as false rather than thrown, unlike the
            // report methods.
            if (settings == null)
            {
                _log.Error("SaveUserSettings:: parameter settings is null");
                return false;
            }

            using (IDbTransaction transaction = this.Connection.BeginTransaction())
            {
                try
                {
                    using (IDbCommand cmd = this.Connection.CreateCommand())
                    {
                        // Existence is checked inside the same transaction as the write, so the
                        // choice between UPDATE and INSERT and the write itself commit together.
                        cmd.CommandText = "SELECT OBJECTID FROM tbusersettings WHERE OBJECTID=@OBJECTID";
                        cmd.Transaction = transaction;
                        
                        // These parameter names include the "@" directly instead of going through
                        // GetParameterPrefix, and no DbType is given.
                        this.AddCommandParameter(cmd, "@OBJECTID", settings.ObjectId);

                        IDataReader reader = cmd.ExecuteReader();

                        bool objectExists = false;

                        // check for records
                        if (reader.Read())
                        {
                            objectExists = true;
                        }

                        // The reader must be closed before the same command and connection execute
                        // again. The @OBJECTID parameter added above stays on the command and is
                        // reused by the UPDATE or INSERT.
                        reader.Close();

                        if (objectExists)
                        {
                            // The UPDATE keeps the OBJECTID key and overwrites every other
                            // settings column.
                            cmd.CommandText = "UPDATE tbusersettings SET LANGUAGE=@LANGUAGE, COVERPAGE=@COVERPAGE, SIGNATURE=@SIGNATURE, RESOLUTION=@RESOLUTION, \r\n" +
                                                                        "BILLINGCODE=@BILLINGCODE, SCOPE=@SCOPE, SCOPESTARTDATE=@SCOPESTARTDATE, SCOPEENDDATE=@SCOPEENDDATE, GROUPBY=@GROUPBY, EXPORTFORMAT=@EXPORTFORMAT, MONITORPOLLINGINSECONDS=@MONITORPOLLINGINSECONDS, USECOVERPAGE=@USECOVERPAGE " + 
                                                                        " WHERE OBJECTID=@OBJECTID";
                        }
                        else
                        {
                            // A new row is inserted with all settings columns, keyed by the object
                            // ID.
                            cmd.CommandText = "INSERT INTO tbusersettings (OBJECTID, LANGUAGE, COVERPAGE, SIGNATURE, RESOLUTION, BILLINGCODE, SCOPE, SCOPESTARTDATE, SCOPEENDDATE, GROUPBY, EXPORTFORMAT, MONITORPOLLINGINSECONDS, USECOVERPAGE) VALUES\r\n" +
                                                                       "(@OBJECTID, @LANGUAGE, @COVERPAGE, @SIGNATURE, @RESOLUTION, @BILLINGCODE, @SCOPE, @SCOPESTARTDATE, @SCOPEENDDATE, @GROUPBY, @EXPORTFORMAT, @MONITORPOLLINGINSECONDS, @USECOVERPAGE)";
                        }

                        this.AddCommandParameter(cmd, "@LANGUAGE", settings.Language);
                        this.AddCommandParameter(cmd, "@COVERPAGE", settings.Coverpage);
                        this.AddCommandParameter(cmd, "@SIGNATURE", settings.Signature);
                        this.AddCommandParameter(cmd, "@RESOLUTION", settings.Resolution);
                        this.AddCommandParameter(cmd, "@BILLINGCODE", settings.BillingCode);
                        this.AddCommandParameter(cmd, "@USECOVERPAGE", settings.UseCoverpage);

                        // A missing scope stores nulls for type and both dates. A scope without a
                        // date range stores its type with null dates.
                        object scopeType = null;
                        object scopeStart = null;
                        object scopeEnd = null;

                        if (settings.ReportsScope != null)
                        {
                            scopeType = settings.ReportsScope.Type;

                            if (settings.ReportsScope.DateRange != null)
                            {
                                scopeStart = settings.ReportsScope.DateRange.DateFrom;
                                scopeEnd = settings.ReportsScope.DateRange.DateTo;
                            }
                        }

                        // Null values from a missing scope go in as parameters, so the columns end
                        // up null.
                        this.AddCommandParameter(cmd, "@SCOPE", scopeType);
                        this.AddCommandParameter(cmd, "@SCOPESTARTDATE", scopeStart);
                        this.AddCommandParameter(cmd, "@SCOPEENDDATE", scopeEnd);
                        this.AddCommandParameter(cmd, "@GROUPBY", settings.ReportsGroupBy);

                        // The enum and the integer go in as given through the untyped parameter
                        // overload.
                        this.AddCommandParameter(cmd, "@EXPORTFORMAT", settings.ReportsExport);
                        this.AddCommandParameter(cmd, "@MONITORPOLLINGINSECONDS", settings.MonitorPollingInSeconds);

                        cmd.ExecuteNonQuery();
                        transaction.Commit();
                        _log.InfoFormat("Succesfully {0} user settings for obejct {1}", objectExists ? "updated" : "added",settings.ObjectId);
                    }                 
                }
                catch (Exception ex)
                {
                    // Failures are logged and rolled back, and false is returned instead of
                    // throwing. Callers only see the boolean result.
                    _log.ErrorFormat("SaveUserSettings: Exception {0}", ex);
                    transaction.Rollback();
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Deletes the user settings
        /// </summary>
        /// <param name="userID">The unique identifier of the user whose settings should be deleted</param>        
        public void DeleteUserSettings(Guid userID)
        {
            string parameterPrefix = this.GetParameterPrefix();

            _log.Info("Deleting user settings for user {0}", userID);

            using (IDbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM tbusersettings WHERE OBJECTID=@OBJECTID";
                cmd.CommandType = CommandType.Text;

                // The Guid is passed as the parameter value here, while GetUserSettings and
                // SaveUserSettings pass the string object ID for the same column.
                this.AddCommandParameter(cmd, parameterPrefix + "OBJECTID", userID);

                // The result of Execute is not checked. The success line is logged whenever no
                // exception escapes.
                Execute(cmd);
                _log.InfoFormat("Succesfully deleted user settings for user {0}", userID);
            }            
        }

        /// <summary>
        /// Get a user settings object
        /// </summary>
        /// <param name="userID">the object ID of the user settings to retrieve</param>
        /// <returns>returns the userSettilgs object associated with the object ID</returns>
        public UserSettings GetUserSettings(string userID)
        {
            // A null or empty ID returns null without a query. A null result also means "no row"
            // or "query failed", and only the log tells these apart.
            if (string.IsNullOrEmpty(userID))
            {
                _log.Error("GetUserSettings:: ObjectId is null");
                return null;
            }

            UserSettings settings = null;

            try
            {                
                using (IDbCommand cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT LANGUAGE, COVERPAGE, SIGNATURE, RESOLUTION, BILLINGCODE, SCOPE, SCOPESTARTDATE, SCOPEENDDATE, GROUPBY, EXPORTFORMAT, MONITORPOLLINGINSECONDS, USECOVERPAGE FROM tbusersettings WHERE OBJECTID=@OBJECTID";

                    this.AddCommandParameter(cmd, "@OBJECTID", userID);

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            settings = new UserSettings();
                            settings.ObjectId = userID;
                            // Each column is read by name, so renaming a column in the SELECT
                            // above breaks the read here.
                            settings.Language = reader.GetDBValue<string>("LANGUAGE");
                            settings.Coverpage = reader.GetDBValue<string>("COVERPAGE");
                            settings.Signature = reader.GetDBValue<string>("SIGNATURE");
                            // Integer columns are cast straight to their enums, so the stored
                            // numbers depend on the enum member values staying fixed.
                            settings.Resolution = (FaxResolution)reader.GetDBValue<int>("RESOLUTION");
                            settings.BillingCode = reader.GetDBValue<string>("BILLINGCODE");
                            // A null USECOVERPAGE leaves UseCoverpage at its UserSettings default.
                            // A stored non-zero value reads as true.
                            if (!reader.IsDBNull("USECOVERPAGE"))
                            {
                                settings.UseCoverpage = Convert.ToBoolean(reader.GetDBValue<int>("USECOVERPAGE"));
                            }                            
                            settings.ReportsScope = new Scope();
                            settings.ReportsScope.Type = (ScopeType)reader.GetDBValue<int>("SCOPE");
                            DateTime? startDate = reader.GetDBValue<DateTime?>("SCOPESTARTDATE");
                            DateTime? endDate = reader.GetDBValue<DateTime?>("SCOPEENDDATE");

                            // A date range is rebuilt only when both dates are stored. With one
                            // date missing, the scope keeps its type but has no range.
                            if (startDate.HasValue && endDate.HasValue)
                            {
                                settings.ReportsScope.DateRange = new DateRange();
                                settings.ReportsScope.DateRange.DateFrom = startDate;
                                settings.ReportsScope.DateRange.DateTo = endDate;
                            }

                            settings.ReportsGroupBy = (GroupBy)reader.GetDBValue<int>("GROUPBY");
                            settings.ReportsExport = (ReportExportFormat)reader.GetDBValue<int>("EXPORTFORMAT");
                            settings.MonitorPollingInSeconds = reader.GetDBValue<int>("MONITORPOLLINGINSECONDS");
                            _log.InfoFormat("Succesfully retrieved user settings for {0}", userID);
                        }
                        else
                        {
                            _log.InfoFormat("Could not retrieve user settings for {0}", userID);
                        }
                        return settings;
                    }                
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("GetUserSettings:: Exception {0}", ex);

                return null;
            }           
        }

        #endregion
    }
}
