/*
 * Works out when a scheduled action should next run from its frequency, start date and last run,
 * and runs that action. The constructor links any given action back to this trigger. NextRun stays
 * null until CalculateNextRun is called, and each call checks against the current UTC clock. Run
 * passes the action's result back to the caller.
 */
using System;
using SchedulingFramework.Interfaces;


namespace SchedulingFramework.Triggers
{
    public class Trigger : ITrigger
    {
        private ITriggerAction _action;

        public ScheduleFrequency Frequency { get; private set; }

        public DateTime StartDate { get; private set; }

        public DateTime? LastExecutedDate { get; private set; }

        public Guid ID { get; set; }

        public DateTime? NextRun { get; private set; }

        public IJob Job { get; set; }

        public Trigger(
            ScheduleFrequency frequency, DateTime startDate)
            : this(frequency, startDate, null, null)
        {
        }

        public Trigger(
            ScheduleFrequency frequency, DateTime startDate, DateTime? lastExecutedDate)
            : this(frequency, startDate, lastExecutedDate, null)
        {
        }

        public Trigger(
            ScheduleFrequency frequency, DateTime startDate, DateTime? lastExecutedDate,
            ITriggerAction triggerAction)
        {
            this.Frequency = frequency;
            this.StartDate = startDate;
            this.LastExecutedDate = lastExecutedDate;
            this._action = triggerAction;

            // The action is only linked back when one is supplied, so the shorter constructors
            // leave it unset.
            if (triggerAction != null)
            {
                triggerAction.Trigger = this;
            }
        }

        public void CalculateNextRun()
        {
            this.NextRun = GetNextRun(this.Frequency, this.StartDate, this.LastExecutedDate);
        }

        public bool Run()
        {
            return this._action.Execute();
        }

        private static DateTime? GetNextRun(ScheduleFrequency frequency, DateTime startsOn, DateTime? lastExecutedDate)
        {
            DateTime tempDate;
            // A trigger that has never run counts from its start date.
            if (lastExecutedDate == null)
            {
                tempDate = startsOn;
            }
            else
            {
                tempDate = lastExecutedDate.Value;
            }

            // One-shot frequencies give the date only while it is still ahead of now; once it has
            // passed, they give null.
            if (frequency == ScheduleFrequency.Once || frequency == ScheduleFrequency.None)
            {
                if (tempDate > DateTime.UtcNow)
                {
                    return tempDate;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Recurring schedules step one period at a time until the date is after now. For
                // example, daily at 09:00 with the last run yesterday and now 10:00 today:
                // yesterday and today 09:00 are not ahead, so tomorrow 09:00 is returned.
                if (tempDate > DateTime.UtcNow)
                {
                    return tempDate;
                }

                if (frequency == ScheduleFrequency.Daily)
                {
                    tempDate = tempDate.AddDays(1);
                }
                else if (frequency == ScheduleFrequency.Weekly)
                {
                    tempDate = tempDate.AddDays(7);
                }
                else if (frequency == ScheduleFrequency.Monthly)
                {
                    // AddMonths clamps to the month's end, so the start date's day is set again
                    // where the month has it. For example, Jan 31 becomes Feb 28, then Mar 31.
                    tempDate = tempDate.AddMonths(1);
                    tempDate = tempDate.AddDays(Math.Min(startsOn.Day, DateTime.DaysInMonth(tempDate.Year, tempDate.Month)) - tempDate.Day);
                }

                // Each missed period adds one level of recursion, so an old start date means deep
                // recursion.
                return GetNextRun(frequency, startsOn, tempDate);
            }
        }
    }

}
