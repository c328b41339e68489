using LANDETRO.DorneNix.Reporting.Reports.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Reporting.Reports.Entities;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
    [Serializable]
    public class FaxLineActivityReportDataSource : BaseFaxActivityReportDataSource
    {
        IList<FaxLineActivityReportEntity> faxActivities;
        public IList<FaxLineActivityReportEntity> FaxActivities
        {
            get { return faxActivities; }
            // Null is rejected, so FaxActivities is always a list after construction.
            set { if (value == null) { throw new ArgumentNullException("FaxActivities"); } faxActivities = value; }
        }

        /// <summary>
        /// faxActivities must be a mutable list: missing dates are added to the caller's list
        /// before aggregation.
        /// </summary>
        public FaxLineActivityReportDataSource(FaxActivityReportFilter filter, IList<DailyTrafficActivity> faxActivities)
            : base(filter)
        {
            FaxActivities = new List<FaxLineActivityReportEntity>();

            // Get all possible dates
            var tmpDates = Helper.GetAllPossibleDates(filter.StartDate, filter.EndDate);
            foreach (var tmpDate in tmpDates)
            {
                // If date is missing (no activity for date) add the missing date with activity set to 0.
                if (faxActivities.Where(x => x.Date == tmpDate).Count() == 0)
                {
                    faxActivities.Add(new DailyTrafficActivity { Date = tmpDate, TotalInbound = 0, TotalOutbound = 0 });
                }
            }

            // Built activity information
            var monthPeriods = Helper.GetMonthPeriods();
            foreach (var tmpFaxActivity in faxActivities)
            {
                // Rows are merged by display text, not by key, so two periods sharing a display
                // string would be summed together.
                var tmpPeriod = Helper.GetPeriodDisplay(monthPeriods, filter.Period, tmpFaxActivity.Date);
                var tmpKeyPeriod = Helper.GetPeriodKey(monthPeriods, filter.Period, tmpFaxActivity.Date);

                var fax = FaxActivities.Where(x => x.Period == tmpPeriod).FirstOrDefault();
                if (fax == null)
                {
                    // The first row seen for a period seeds the totals; later rows add to them,
                    // e.g. 3 and 2 inbound become 5.
                    FaxActivities.Add(new FaxLineActivityReportEntity { PeriodKey = tmpKeyPeriod, Period = tmpPeriod, TotalInbound = tmpFaxActivity.TotalInbound, TotalOutbound = tmpFaxActivity.TotalOutbound });
                }
                else
                {
                    fax.TotalInbound += tmpFaxActivity.TotalInbound;
                    fax.TotalOutbound += tmpFaxActivity.TotalOutbound;
                }
            }
        }
    }
}
