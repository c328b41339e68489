using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Reporting.Reports.Entities;
using LANDETRO.DorneNix.Reporting.Reports.Filters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
    [Serializable]
    public class GraphicalFaxLineReportDataSource : BaseFaxActivityReportDataSource
    {
        public IList<LineTrafficActivitySummary> Summary { get; private set; }
        public IList<GraphicalFaxLineActivityReportEntity> LineActivities { get; private set; }

        /// <summary>
        /// Each line's Activities list is mutated in place to add zero-activity dates, so the
        /// caller sees the padding.
        /// </summary>
        public GraphicalFaxLineReportDataSource(FaxActivityReportFilter filter, IList<LineTrafficActivitySummary> summary, IList<LineAndDayTrafficActivity> lineDailyFaxActivities) : base(filter)
        {
            Summary = summary;
            LineActivities = new List<GraphicalFaxLineActivityReportEntity>();

            // Get all possible dates
            var tmpDates = Helper.GetAllPossibleDates(filter.StartDate, filter.EndDate);

            // Padding every line to the full date range gives all chart series the same periods,
            // even for lines idle on some days.
            foreach (var tmpLineActivity in lineDailyFaxActivities)
            {
                // Check Period
                foreach (var tmpDate in tmpDates)
                {
                    if (tmpLineActivity.Activities.Where(x => x.Date == tmpDate).Count() == 0)
                    {
                        tmpLineActivity.Activities.Add(new DailyTrafficActivity { Date = tmpDate, TotalInbound = 0, TotalOutbound = 0 });
                    }
                }
            }

            // Built activity information
            var monthPeriods = Helper.GetMonthPeriods();

            // Build each activity
            foreach (var tmpLineActivity in lineDailyFaxActivities)
            {
                var sortedActivities = new List<FaxLineActivityReportEntity>();
                foreach (var tmpFaxActivity in tmpLineActivity.Activities)
                {
                    var tmpPeriod = Helper.GetPeriodDisplay(monthPeriods, filter.Period, tmpFaxActivity.Date);
                    var tmpKeyPeriod = Helper.GetPeriodKey(monthPeriods, filter.Period, tmpFaxActivity.Date);

                    // Grouping is by display text; the key from the first row of a period is kept
                    // for ordering.
                    var fax = sortedActivities.Where(x => x.Period == tmpPeriod).FirstOrDefault();
                    if (fax == null)
                    {
                        sortedActivities.Add(new FaxLineActivityReportEntity { PeriodKey = tmpKeyPeriod, Period = tmpPeriod, TotalInbound = tmpFaxActivity.TotalInbound, TotalOutbound = tmpFaxActivity.TotalOutbound });
                    }
                    else
                    {
                        fax.TotalInbound += tmpFaxActivity.TotalInbound;
                        fax.TotalOutbound += tmpFaxActivity.TotalOutbound;
                    }
                }

                // Re-order by date.
                sortedActivities = sortedActivities.OrderBy(x => x.PeriodKey).ToList();

                // Save activity
                LineActivities.Add(new GraphicalFaxLineActivityReportEntity { Line = tmpLineActivity.Line, Activities = sortedActivities });
            }

            // Re-order by line.
            LineActivities = LineActivities.OrderBy(x => x.Line).ToList();
        }
    }
}
