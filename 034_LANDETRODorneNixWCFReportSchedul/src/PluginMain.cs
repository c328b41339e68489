using LANDETRO.Common.Logging;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Reporting.Mailer;
using LANDETRO.DorneNix.Reporting.ReportGenerator;
using LANDETRO.DorneNix.Settings;
using LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections;
using LANDETRO.DorneNix.UserManagement;
using LANDETRO.DorneNix.UserManagement.Service;
using LANDETRO.DorneNix.WCF.Reporting.ServiceObjects;
using SchedulingFramework;
using SchedulingFramework.Interfaces;
using SchedulingFramework.Triggers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace LANDETRO.DorneNix.WCF.ReportScheduler.Service
{
    /// <summary>
    /// Keeps one timer armed for the next due report. Each time it fires, every job that is due
    /// runs as its own task, and the timer is re-armed from the schedules in the database.
    /// </summary>
    public class PluginMain : WCFServiceBase, IReportScheduler, IServiceBaseCommon, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Schedules due more than 30 days ahead are not loaded. This keeps the timer due time
        /// within a bounded range, and a later sync picks them up once they come within 30 days.
        /// </summary>
        private const int timerIntervalMaxDays = 30;

        private ManualResetEventSlim _evtProcessJobs;

        private Timer _jobScheduleTimer;

        private CultureInfo _applicationCulture;

        private CultureInfo _applicationUICulture;

        private JobScheduler _jobScheduler;

        private List<Task> _jobTasks;

        #endregion

        #region Constructor

        public PluginMain()
        {
            // Starts signalled, so that CalculateNextJobRun does not block before the timer has
            // fired even once.
            _evtProcessJobs = new ManualResetEventSlim(true);
            // Created without a due time. It only fires after UpdateSchedulerTimer calls Change.
            _jobScheduleTimer = new Timer(jobScheduleTimer_Elapsed);
            _jobScheduler = new JobScheduler("DorneNix Report Scheduler");
            _jobTasks = new List<Task>();
            // The cultures are captured here because reports switch the thread culture per report.
            // UpdateSchedulerTimer restores these values before logging.
            _applicationCulture = Thread.CurrentThread.CurrentCulture;
            _applicationUICulture = Thread.CurrentThread.CurrentUICulture;
        
           UpdateSchedulerTimer();
        }
      
        #endregion

        #region Public Methods

        public void CalculateNextJobRun()
        {
            // Blocks while the timer callback is starting jobs, so an outside recalculation cannot
            // sync the jobs while they are being replaced.
            _evtProcessJobs.Wait();

            UpdateSchedulerTimer();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Logger.Instance.Info("Method: Dispose");

            _evtProcessJobs = null;
            _jobScheduleTimer = null;
            _applicationCulture = null;
            _applicationUICulture = null;            
            _jobScheduler = null;
            _jobTasks = null;
        }

        #endregion

        #region Private Methods

        private void jobScheduleTimer_Elapsed(Object sender)
        {
            Task[] tasks = null;

            try
            {
                // Held unsignalled until the jobs have started and the timer has been re-armed.
                _evtProcessJobs.Reset();

                tasks = StartJobs();

                _jobTasks.AddRange(tasks);

                // Re-arms the timer before waiting on the tasks. The next run can then fire while
                // long reports from this run are still in progress.
                UpdateSchedulerTimer();                
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);

                ArmResyncTimer();
            }
            finally
            {
                // Signalled before CheckJobStatus, which blocks until every task ends, so callers
                // of CalculateNextJobRun are not held up by report generation.
                _evtProcessJobs.Set();

                CheckJobStatus(tasks);

                // Faulted tasks stay in _jobTasks. Only tasks that completed normally are removed.
                _jobTasks.RemoveAll(x => x.Status == TaskStatus.RanToCompletion);
            }
        }

        /// <summary>
        /// Returns true only when the scheduler's next jobs were replaced. The caller re-arms the
        /// timer only in that case; a next run beyond timerIntervalMaxDays arms a later resync here.
        /// Jobs are compared by ID and NextTrigger, so a moved start time also forces a resync.
        /// </summary>
        private bool SyncJobs()
        {
            IList<IJob> jobsInScheduler = _jobScheduler.GetNextScheduledJobs();

            IList<IJob> jobsInDatabase = GetDatabaseJobs();

            // A throwaway scheduler works out the next jobs from the database without touching the
            // live one.
            JobScheduler js = new JobScheduler(string.Empty);

            js.AddJobs(jobsInDatabase);

            js.CalculateNextJobRun();

            // A due time of zero or less means no upcoming run, and the live jobs are kept as they
            // are.
            if (js.NextJobRunDueTime > 0)
            {
                if (js.NextJobRun <= DateTime.UtcNow.AddDays(timerIntervalMaxDays))
                {
                    bool sync = false;

                    IList<IJob> nextJobsFromDb = js.GetNextScheduledJobs();

                    // An empty live scheduler always resyncs. This is true after construction and
                    // after its jobs have run.
                    if (jobsInScheduler.Count == 0 || jobsInScheduler.Count != nextJobsFromDb.Count)
                    {
                        sync = true;
                    }
                    else
                    {
                        var matchingIds = from x in jobsInScheduler
                                          join y in nextJobsFromDb on new { ID = x.ID, NextTrigger = x.NextTrigger } equals new { ID = y.ID, NextTrigger = y.NextTrigger }
                                          select x;

                        sync = (matchingIds.Count() != jobsInScheduler.Count);
                    }

                    if (sync)
                    {
                        _jobScheduler.RemoveAllJobs();

                        _jobScheduler.AddJobs(nextJobsFromDb);

                        _jobScheduler.CalculateNextJobRun();

                        return true;
                    }
                }
                else
                {
                    ArmResyncTimer();
                }
            }

            return false;
        }

        private IList<IJob> GetDatabaseJobs()
        {
            IList<ScheduledReport> reports;

            // Throws a NullReferenceException when the user management connection is not
            // configured, because the store is null.
            using (IReportOptionsData store = DatabaseManager.GetReportOptionsStore())
            {
                reports = store.GetAllScheduledReports();
            }

            IList<IJob> jobs = new List<IJob>();

            IJob job = null;

            ITrigger trigger = null;

            foreach (ScheduledReport report in reports)
            {
                // Disabled reports get no trigger, so they drop out at the next sync.
                if (report.Enabled)
                {
                    // The trigger only carries the report ID. ReportAction reloads the full report
                    // when it runs, so edits made after scheduling still take effect.
                    trigger = new Trigger(report.Frequency, report.StartDate, null, new ReportAction(report.ID));

                    trigger.ID = report.ID;

                    job = new Job(report.ID, report.DisplayName);

                    job.AddTrigger(trigger);

                    jobs.Add(job);
                }
            }

            return jobs;
        }

        private Task[] StartJobs()
        {
            IList<IJob> jobs = _jobScheduler.GetNextScheduledJobs();

            // If the reporting connection is not configured, connectionString is null and the log
            // call below throws. The timer callback catches and logs that.
            IConnectionString connectionString = DorneNixConfiguration.GetReportingConnectionString();            
                        
            Logger.Instance.Info("Execute '{0}' jobs using '{1}' database", jobs.Count, connectionString.URI);

            List<Task> tasks = new List<Task>();

            Task task;

            foreach (IJob job in jobs)
            {
                Logger.Instance.Info("Report ID '{0}'. Create Task which needs to be executed", job.ID);                
                
                // Each job runs on its own thread-pool task, so one slow report does not delay the
                // others.
                task = new Task(new Action(job.Run));

                task.Start();

                tasks.Add(task);
            }

            return tasks.ToArray();
        }

        private void CheckJobStatus(Task[] tasks)
        {
            if (tasks == null)
            {
                return;
            }

            try
            {
                // Waits for every task. All failures arrive together as one AggregateException,
                // one inner exception per failed job.
                Task.WaitAll(tasks);
            }
            catch (AggregateException ex)
            {
                if (ex.InnerExceptions.Count > 0)
                {
                    ScheduledReport report;

                    FMObject user;

                    LANDETRO.DorneNix.Reporting.Mailer.Report mailer;

                    Guid reportId;

                    foreach (Exception exception in ex.InnerExceptions)
                    {
                        // ReportAction attaches the loaded report, or only its ID, to the
                        // exception. Only with the full report can the owner be emailed.
                        if (exception.Data.Contains(ReportAction.Report))
                        {
                            report = (ScheduledReport)exception.Data[ReportAction.Report];

                            // The error email is rendered in the report's own culture. This
                            // changes the timer thread's culture, and UpdateSchedulerTimer
                            // restores it later.
                            Thread.CurrentThread.CurrentCulture = new CultureInfo(report.Action.CultureID);
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(report.Action.UICultureID);

                            Logger.Instance.Info("Report ID '{0}'. Current thread Culture changed to '{1}' and UICulture to '{2}'", report.ID, Thread.CurrentThread.CurrentCulture.ToString(), Thread.CurrentThread.CurrentUICulture.ToString());

                            user = GetUser(report.UserID);

                            if (user != null)
                            {
                                Logger.Instance.Info("Report ID '{0}'. Start sending failure report via email", report.ID);

                                mailer = new LANDETRO.DorneNix.Reporting.Mailer.Report(Path.GetTempPath(), FMDirectory.TemplatesDirectory, FMDirectory.PickupDirectory);

                                mailer.SendEmailError(user.EmailAddress, report.ReportType);

                                Logger.Instance.Info("Report ID '{0}'. Finished sending failure report via email", report.ID);
                            }
                            else
                            {
                                Logger.Instance.Error("Report ID '{0}'. User '{1}' could not be resolved", report.ID, report.UserID);
                            }
                        }
                        else if (exception.Data.Contains(ReportAction.ReportID))
                        {
                            reportId = (Guid)exception.Data[ReportAction.ReportID];

                            Logger.Instance.Error("Report ID '{0}'. System notification email could not be sent because the report details could not be retrieved from the database", reportId);
                        }

                        Logger.Instance.Error(exception);
                    }
                }
                else
                {
                    Logger.Instance.Error(ex);
                }
            }
        }

        private void UpdateSchedulerTimer()
        { 
            bool updated = SyncJobs();

            if (updated)
            {
                long next = _jobScheduler.NextJobRunDueTime;

                if (next > 0)
                {
                    // Restored because CheckJobStatus and earlier runs may have left a report's
                    // culture on this thread.
                    Thread.CurrentThread.CurrentCulture = _applicationCulture;
                    Thread.CurrentThread.CurrentUICulture = _applicationUICulture;

                    Logger.Instance.Info("JobScheduleTimer wakes up again on '{0}'", _jobScheduler.NextJobRun.Value.ToLocalTime().ToString());

                    // A period of 0 makes this a one-shot timer. Each firing has to re-arm it.
                    _jobScheduleTimer.Change(next, 0);
                }
            }
        }

        /// <summary>
        /// Clears the live jobs and arms the timer for a later sync after timerIntervalMaxDays.
        /// </summary>
        private void ArmResyncTimer()
        {
            _jobScheduler.RemoveAllJobs();

            _jobScheduleTimer.Change((long)TimeSpan.FromDays(timerIntervalMaxDays).TotalMilliseconds, 0);
        }

        /// <summary>
        /// Returns null when the lookup fails. The error is logged here and the caller logs the
        /// unresolved user.
        /// </summary>
        private FMObject GetUser(Guid userID)
        {
            try
            {
                FMUserManagementService proxy = new FMUserManagementService();

                return proxy.GetFMObject(userID.ToString());
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);

                return null;
            }
        }

        #endregion


        void IServiceBaseCommon.Alive()
        {
           base.Alive();
        }
    }
}
