using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Reporting.Mailer;
using LANDETRO.DorneNix.Reporting.ReportGenerator;
using LANDETRO.DorneNix.Settings;
using LANDETRO.DorneNix.Settings.DataLayer;
using LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections;
using SchedulingFramework.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace LANDETRO.DorneNix.WCF.ReportScheduler.Service
{
    /// <summary>
    /// Runs one scheduled report: it loads the report, generates it in the report's culture and
    /// emails the result.
    /// </summary>
    internal class ReportAction : ITriggerAction
    {
        #region Constants

        /// <summary>
        /// Keys into Exception.Data that PluginMain.CheckJobStatus reads to find the failed report.
        /// </summary>
        public const string Report = "Report";

        public const string ReportID = "ReportID";

        #endregion

        #region Private Fields

        private ScheduledReport _scheduledReport; 

        private Guid _reportID;

        #endregion

        #region Constructor
        
        public ReportAction(Guid reportID)
        {
            _reportID = reportID;
        }

        #endregion

        #region ITriggerAction Members
        public ITrigger Trigger
        {
            get;
            set;
        }
        #endregion

        #region Public Methods
        
        public bool Execute()
        {
            // The report is read again on every run, so a report deleted since scheduling is
            // skipped with false instead of throwing.
            try
            {           
                using (IReportOptionsData store = DatabaseManager.GetReportOptionsStore())
                {
                    _scheduledReport = store.GetScheduledReportByID(_reportID);
                }

                if (_scheduledReport == null)
                {
                    Logger.Instance.Info("Report ID '{0}' does not exist in the database", _reportID);

                    return false;
                }

                // Sets the culture before generation so that the report's formatting and text
                // follow the owner's settings.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(_scheduledReport.Action.CultureID);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_scheduledReport.Action.UICultureID);

                Logger.Instance.Info("Report ID '{0}'. Current thread Culture changed to '{1}' and UICulture to '{2}'", Trigger.Job.ID, Thread.CurrentThread.CurrentCulture.ToString(), Thread.CurrentThread.CurrentUICulture.ToString());

                // The date range is worked out at run time from the scope, so a relative scope
                // moves forward with each run.
                DateRange dates = LANDETRO.DorneNix.Settings.Helper.GetScopeDateRange(_scheduledReport.Scope);

                byte[] data = null;

                IArchiveConnection reportingConnection = DatabaseManager.GetReportingConnection();

                try
                {
                    Logger.Instance.Info("Report ID '{0}'. Generate report", Trigger.Job.ID);

                    LANDETRO.DorneNix.Reporting.ReportGenerator.Report generator = new LANDETRO.DorneNix.Reporting.ReportGenerator.Report(reportingConnection);

                    data = generator.Generate(
                        Trigger.Job.ID,
                        _scheduledReport.DisplayName,
                        _scheduledReport.ReportType,
                        _scheduledReport.ExportFormat,
                        dates,
                        _scheduledReport.Filters,
                        _scheduledReport.Action.UtcOffset);
                }
                finally
                {
                    // The finally block disposes the connection even when generation throws. The
                    // null check covers an unconfigured reporting connection.
                    if (reportingConnection != null)
                    {
                        reportingConnection.Dispose();
                    }
                }

                // A null result means nothing was generated. It counts as a failure without an
                // exception, so no error email is sent.
                if (data != null)
                {
                    Logger.Instance.Info("Report ID '{0}'. Start sending report via email", Trigger.Job.ID);
                    
                    LANDETRO.DorneNix.Reporting.Mailer.Report generator = new LANDETRO.DorneNix.Reporting.Mailer.Report(Path.GetTempPath(), FMDirectory.TemplatesDirectory, FMDirectory.PickupDirectory);

                    generator.SendUsageEmail(
                        _scheduledReport.Action.EmailTo,
                        _scheduledReport.DisplayName,
                        _scheduledReport.ReportType,
                        dates,
                        _scheduledReport.Filters,
                        data,
                        _scheduledReport.ExportFormat);

                    Logger.Instance.Info("Report ID '{0}'. Finished sending report via email", Trigger.Job.ID);

                    return true;
                }
                else
                {
                    Logger.Instance.Error("Report ID '{0}'. Report not generated", Trigger.Job.ID);

                    return false;
                }
            }
            catch (Exception exception)
            {
                // Add report object so it can be retrieved when Jobs are evaluated               
                if (_scheduledReport != null)
                {
                    exception.Data.Add(Report, _scheduledReport);
                }
                else
                {
                    exception.Data.Add(ReportID, _reportID);
                }

                // A bare throw keeps the original stack trace. The failure reaches Task.WaitAll in
                // CheckJobStatus.
                throw;
            }
        }

        #endregion
    }
}
