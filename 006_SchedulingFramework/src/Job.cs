using System;
using System.Collections.Generic;
using System.Linq;
using SchedulingFramework.Interfaces;

namespace SchedulingFramework
{
    /// <summary>
    /// A job owns a list of triggers and runs the ones whose next run equals the job's earliest
    /// trigger time.
    /// </summary>
    public class Job : IJob
    {
        private string jobName;

        private IList<ITrigger> triggers;

        public Guid ID { get; private set; }

        public string Name
        {
            get { return this.jobName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // The empty string is rejected too, but it still reports
                    // ArgumentNullException.
                    throw new ArgumentNullException("JobName");
                }

                this.jobName = value;
            }
        }

        public string Description { get; set; }

        public DateTime? PreviousTrigger { get; private set; }

        public DateTime? NextTrigger { get; private set; }

        public JobStatus Status { get; private set; }

        public Job(string name) : this(Guid.NewGuid(), name)
        {
        }

        public Job(Guid id, string name)
        {
            this.ID = id;
            // Goes through the Name setter, so a null or empty name throws from the constructor.
            this.Name = name;
            this.Status = JobStatus.Idle;
            this.triggers = new List<ITrigger>();
        }

        public void Run()
        {
            this.Status = JobStatus.Running;

            DateTime now = DateTime.UtcNow;

            // Find all triggers should be run
            IList<ITrigger> currentTriggers =
                (from x in this.triggers where x.NextRun == this.NextTrigger select x).ToList();
            foreach (ITrigger trigger in currentTriggers)
            {
                trigger.Run();
            }

            // Records the time the run started, not the time it finished.
            this.PreviousTrigger = now;
            this.Status = JobStatus.Idle;
        }


        public void CalculateNextRun()
        {
            ITrigger nextRunTrigger = this.GetNextRun();
            // With no triggers the previous NextTrigger is kept rather than cleared.
            if (nextRunTrigger != null)
            {
                this.NextTrigger = nextRunTrigger.NextRun;
            }
        }

        private ITrigger GetNextRun()
        {
            ITrigger nextRunTrigger = null;

            foreach (ITrigger trigger in this.triggers)
            {
                // Each trigger is recalculated before comparison, so stale NextRun values never
                // take part.
                trigger.CalculateNextRun();

                // A null NextRun never wins over a scheduled one, so a null trigger is only kept
                // when no trigger has a scheduled run.
                if (nextRunTrigger == null || (trigger.NextRun != null &&
                    (nextRunTrigger.NextRun == null || trigger.NextRun < nextRunTrigger.NextRun)))
                {
                    nextRunTrigger = trigger;
                }
            }

            return nextRunTrigger;
        }

        public void AddTrigger(ITrigger trigger)
        {
            // Links the trigger back to this job before storing it.
            trigger.Job = this;
            this.triggers.Add(trigger);
        }

        public bool RemoveTrigger(ITrigger trigger)
        {
            return this.triggers.Remove(trigger);
        }

        public IList<ITrigger> GetAllTriggers()
        {
            // Returns the live list, so changes made by callers alter this job's triggers.
            return this.triggers;
        }

        public ITrigger GetTrigger(Guid id)
        {
            return (from x in triggers where x.ID == id select x).FirstOrDefault();
        }
    }
}
