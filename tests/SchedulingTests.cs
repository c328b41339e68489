/*
 * Checks how a Trigger computes NextRun from its frequency, its start and an optional last
 * execution, and how a JobScheduler picks, among its jobs, those due at the earliest upcoming run.
 * Every test builds its dates from DateTime.UtcNow and calls the Calculate method before reading
 * the results, since NextRun is only filled in by that call.
 */
using System;
using System.Linq;
using SchedulingFramework;
using SchedulingFramework.Triggers;
using Xunit;

namespace Program.Tests
{
    public class SchedulingTests
    {
        [Fact]
        public void OnceTriggerRunsOnlyWhileItsDateIsAhead()
        {
            // Kept in a variable because the assert compares exact ticks, and a second UtcNow read
            // would differ.
            DateTime ahead = DateTime.UtcNow.AddHours(1);
            var future = new Trigger(ScheduleFrequency.Once, ahead);
            var past = new Trigger(ScheduleFrequency.Once, DateTime.UtcNow.AddHours(-1));

            future.CalculateNextRun();
            past.CalculateNextRun();

            Assert.Equal(ahead, future.NextRun);
            // A once trigger whose date has passed gets no next run at all, rather than its past
            // date.
            Assert.Null(past.NextRun);
        }

        [Theory]
        [InlineData(ScheduleFrequency.Daily, 1)]
        [InlineData(ScheduleFrequency.Weekly, 7)]
        public void RecurringTriggerStepsPastNowByItsPeriod(ScheduleFrequency frequency, int days)
        {
            // Daily: start is 3 days minus 1 hour back, so stepping by one day passes now after
            // three steps, one hour ahead; Weekly steps three weeks from 21 days back.
            DateTime start = DateTime.UtcNow.AddDays(-days * 3).AddHours(1);
            var trigger = new Trigger(frequency, start);

            trigger.CalculateNextRun();

            Assert.Equal(start.AddDays(days * 3), trigger.NextRun);
        }

        [Fact]
        public void MonthlyTriggerCountsFromTheLastExecution()
        {
            DateTime last = DateTime.UtcNow.AddDays(-10);
            // The third argument is the last execution; the start two years earlier must not
            // matter, the expected run being one month after the last.
            var trigger = new Trigger(ScheduleFrequency.Monthly, last.AddYears(-2), last);
            // Started on the 31st: each run is on the month's last day, not on the day a short month left.
            var endOfMonth = new Trigger(ScheduleFrequency.Monthly, new DateTime(2020, 1, 31, 9, 0, 0));

            trigger.CalculateNextRun();
            endOfMonth.CalculateNextRun();

            Assert.Equal(last.AddMonths(1), trigger.NextRun);
            DateTime next = endOfMonth.NextRun.Value;
            // Only the day is checked: it must be the last day of whatever month the next run
            // falls in.
            Assert.Equal(DateTime.DaysInMonth(next.Year, next.Month), next.Day);
        }

        [Fact]
        public void SchedulerPicksTheEarliestJobsAndLeavesTheLaterOnes()
        {
            DateTime soon = DateTime.UtcNow.AddMinutes(5);
            var first = new Job("first");
            first.AddTrigger(new Trigger(ScheduleFrequency.Once, soon));
            var alsoFirst = new Job("also first");
            // Started two days before soon, this daily trigger lands exactly on soon after two
            // steps.
            alsoFirst.AddTrigger(new Trigger(ScheduleFrequency.Daily, soon.AddDays(-2)));
            var later = new Job("later");
            later.AddTrigger(new Trigger(ScheduleFrequency.Once, soon.AddHours(1)));
            var done = new Job("done");
            done.AddTrigger(new Trigger(ScheduleFrequency.Once, DateTime.UtcNow.AddDays(-1)));
            var doneThenFirst = new Job("done, then first");
            doneThenFirst.AddTrigger(new Trigger(ScheduleFrequency.Once, DateTime.UtcNow.AddDays(-1)));
            // A job counts as due when any one of its triggers is, here the second.
            doneThenFirst.AddTrigger(new Trigger(ScheduleFrequency.Once, soon));
            var scheduler = new JobScheduler("reports");
            scheduler.AddJob(later);
            scheduler.AddJob(first);
            scheduler.AddJob(done);
            scheduler.AddJob(alsoFirst);
            scheduler.AddJob(doneThenFirst);

            scheduler.CalculateNextJobRun();

            Assert.Equal(soon, scheduler.NextJobRun);
            // Order counts: the expected sequence is the jobs' order of addition, with later and
            // done left out.
            Assert.Equal(new[] { "first", "also first", "done, then first" }, scheduler.GetNextScheduledJobs().Select(j => j.Name));
            // In milliseconds: soon is at most 5 * 60 * 1000 = 300000 ms ahead, and at least 1.
            Assert.InRange(scheduler.NextJobRunDueTime, 1, 5 * 60 * 1000);
        }

        [Fact]
        public void SchedulerWithNothingAheadHasNoNextRun()
        {
            var done = new Job("done");
            done.AddTrigger(new Trigger(ScheduleFrequency.Once, DateTime.UtcNow.AddDays(-1)));
            var scheduler = new JobScheduler("reports");
            scheduler.AddJob(done);

            scheduler.CalculateNextJobRun();

            Assert.Null(scheduler.NextJobRun);
            // With nothing ahead the due time is 0, not negative.
            Assert.Equal(0, scheduler.NextJobRunDueTime);
        }
    }
}
