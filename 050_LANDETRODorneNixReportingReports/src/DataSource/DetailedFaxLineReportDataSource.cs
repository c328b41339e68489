using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Reporting.Reports.Entities;
using LANDETRO.DorneNix.Reporting.Reports.Filters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
    [Serializable]
    public class DetailedFaxLineReportDataSource : BaseFaxActivityReportDataSource
    {
        public IList<LineTrafficActivitySummary> Summary { get; private set; }
        public IList<LineTrafficActivity> LineActivities { get; private set; }

        public bool GroupByDay { get; private set; }
        public bool GroupByWeek { get; private set; }
        public bool GroupByUser { get; private set; }
        public bool GroupByStatus { get; private set; }

        /// <summary>
        /// Each single-list overload routes to the full constructor with the other groupings null;
        /// the non-null list decides which GroupBy flag is true.
        /// </summary>
        public DetailedFaxLineReportDataSource(FaxActivityReportFilter filter, IList<LineTrafficActivitySummary> summary, IList<LineAndDayTrafficActivity> lineDailyFaxActivities)
            : this(filter, summary, lineDailyFaxActivities, null, null, null)
        {
        }

        public DetailedFaxLineReportDataSource(FaxActivityReportFilter filter, IList<LineTrafficActivitySummary> summary, IList<LineAndWeekTrafficActivity> lineWeeklyFaxActivities)
            : this(filter, summary, null, lineWeeklyFaxActivities, null, null)
        {
        }

        public DetailedFaxLineReportDataSource(FaxActivityReportFilter filter, IList<LineTrafficActivitySummary> summary, IList<LineAndUserTrafficActivity> lineUserFaxActivities)
            : this(filter, summary, null, null, lineUserFaxActivities, null)
        {
        }

        public DetailedFaxLineReportDataSource(FaxActivityReportFilter filter, IList<LineTrafficActivitySummary> summary, IList<LineAndStatusTrafficActivity> lineStatusFaxActivities)
            : this(filter, summary, null, null, null, lineStatusFaxActivities)
        {
        }

        /// <summary>
        /// summary must not be null because it is enumerated; one LineTrafficActivity is produced
        /// per summary row, in summary order, even when no grouped data matches its line.
        /// </summary>
        public DetailedFaxLineReportDataSource(FaxActivityReportFilter filter, IList<LineTrafficActivitySummary> summary, IList<LineAndDayTrafficActivity> lineDailyFaxActivities, IList<LineAndWeekTrafficActivity> lineWeeklyFaxActivities, IList<LineAndUserTrafficActivity> lineUserFaxActivities, IList<LineAndStatusTrafficActivity> lineStatusFaxActivities)
            : base(filter)
        {
            Summary = summary;
            LineActivities = new List<LineTrafficActivity>();

            // A grouping flag is true whenever its list was supplied, even if that list is empty
            // or holds nothing for any line.
            GroupByDay = !(lineDailyFaxActivities == null);
            GroupByWeek = !(lineWeeklyFaxActivities == null);
            GroupByUser = !(lineUserFaxActivities == null);
            GroupByStatus = !(lineStatusFaxActivities == null);

            foreach (var tmpSummary in summary)
            {
                LineTrafficActivity tmpLineActivity = new LineTrafficActivity();
                tmpLineActivity.Line = tmpSummary.Line;

                if (lineDailyFaxActivities != null)
                {
                    // Only the first entry for a line is used; duplicates for the same line are
                    // ignored.
                    var tmpLinDayActivity = lineDailyFaxActivities.Where(x => x.Line == tmpSummary.Line).FirstOrDefault();
                    if (tmpLinDayActivity != null)
                    {
                        // The activity list is shared with the input entry, not copied.
                        tmpLineActivity.DailyActivities = tmpLinDayActivity.Activities;
                    }
                }

                if (lineWeeklyFaxActivities != null)
                {
                    var tmpLinWeeklyActivity = lineWeeklyFaxActivities.Where(x => x.Line == tmpSummary.Line).FirstOrDefault();
                    if (tmpLinWeeklyActivity != null)
                    {
                        tmpLineActivity.WeeklyActivities = tmpLinWeeklyActivity.Activities;
                    }
                }

                if (lineUserFaxActivities != null)
                {
                    var tmpLinUserActivity = lineUserFaxActivities.Where(x => x.Line == tmpSummary.Line).FirstOrDefault();
                    if (tmpLinUserActivity != null)
                    {
                        tmpLineActivity.UserActivities = tmpLinUserActivity.Activities;
                    }
                }

                if (lineStatusFaxActivities != null)
                {
                    var tmpLinStatusActivity = lineStatusFaxActivities.Where(x => x.Line == tmpSummary.Line).FirstOrDefault();
                    if (tmpLinStatusActivity != null)
                    {
                        // This writes DisplayStatus into the caller's objects, so the input list
                        // is changed as a side effect.
                        foreach (var tmpStatusActivity in tmpLinStatusActivity.Activities)
                        {
                            // The resource key is "_FaxStatus" plus the enum name, e.g.
                            // "_FaxStatus" followed by the member name; a code with no enum member
                            // yields its number as text instead.
                            tmpStatusActivity.DisplayStatus = Helper.GetResourceString("_FaxStatus" + ((StatusCodeFax)tmpStatusActivity.StatusCode).ToString());
                        }

                        tmpLineActivity.StatusActivities = tmpLinStatusActivity.Activities;
                    }
                }

                LineActivities.Add(tmpLineActivity);
            }
        }
    }
}
