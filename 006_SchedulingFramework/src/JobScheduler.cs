using System;
using System.Collections.Generic;
using System.Linq;
using SchedulingFramework.Interfaces;


namespace SchedulingFramework
{
    /// <summary>
    /// Works out which jobs run next, when, and how long remains until then.
    /// </summary>
    public class JobScheduler
    {
        private IList<IJob> jobs;
        private IList<IJob> nextScheduledJobs;

        public string Name { get; private set; }

        public DateTime? NextJobRun { get; private set; }

        public long NextJobRunDueTime { get; private set; }

        public JobScheduler(string name)
        {
            this.Name = name;
            this.jobs = new List<IJob>();
            this.nextScheduledJobs = new List<IJob>();
        }

        public void AddJobs(IList<IJob> jobs)
        {
            foreach (IJob job in jobs)
            {
                this.jobs.Add(job);
            }
        }

        public void AddJob(IJob job)
        {
            this.jobs.Add(job);
        }

        public void RemoveAllJobs()
        {
            this.jobs.Clear();
        }

        public bool RemoveJob(IJob job)
        {
            return this.jobs.Remove(job);
        }

        public IList<IJob> GetJobs()
        {
            // Returns the live list, so callers share it with the scheduler.
            return this.jobs;
        }

        public IJob GetJob(Guid id)
        {
            return (from x in jobs where x.ID == id select x).FirstOrDefault();
        }

        public IList<IJob> GetNextScheduledJobs()
        {
            return this.nextScheduledJobs;
        }

        public void CalculateNextJobRun()
        {
            // Loops until the next run is in the future or there is none. A due time of zero or
            // less means the run is due now or overdue, so it recalculates.
            while (true)
            {
                this.nextScheduledJobs = this.GetScheduledJobs();

                this.NextJobRun = this.GetNextScheduleRun();
                this.NextJobRunDueTime = this.GetNextScheduleRunDueTimeInMilliseconds();
                if (this.NextJobRunDueTime > 0)
                {
                    break;
                }

                if (!this.NextJobRun.HasValue)
                {
                    break;
                }
            }
        }

        private IList<IJob> GetScheduledJobs()
        {
            // Locks on the list itself, so other code has to lock the same list for this to guard
            // it.
            lock (this.jobs)
            {
                foreach (IJob job in this.jobs)
                {
                    job.CalculateNextRun();
                }

                // Min over an empty list would give no time to compare against, so this returns
                // early.
                if (this.jobs.Count == 0)
                {
                    return new List<IJob>();
                }

                // Nullable Min ignores nulls, so the result is null only when no job has a next
                // run.
                DateTime? firstJobRuns = this.jobs.Min(x => x.NextTrigger);
                return this.jobs.Where(x => x.NextTrigger == firstJobRuns).ToList();
            }
        }

        private DateTime? GetNextScheduleRun()
        {
            if (this.nextScheduledJobs.Count == 0)
            {
                return null;
            }

            // All scheduled jobs share the same NextTrigger, so the first one stands for all of
            // them.
            IJob nextJob = this.nextScheduledJobs.First();
            return nextJob.NextTrigger;
        }

        private long GetNextScheduleRunDueTimeInMilliseconds()
        {
            if (!this.NextJobRun.HasValue)
            {
                return 0;
            }

            TimeSpan ts = this.NextJobRun.Value.Subtract(DateTime.UtcNow);
            // Truncated toward zero, so a run 0.9 ms away yields 0 and counts as due.
            return (long) ts.TotalMilliseconds;
        }
    }
}
