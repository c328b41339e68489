using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Reporting.Reports.Entities;
using LANDETRO.DorneNix.Reporting.Reports.Filters;
using System;
using System.Collections.Generic;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
    [Serializable]
    public class FaxStatusReportDataSource : BaseFaxActivityReportDataSource
    {
        public IList<DailyStatusActivity> DailyFaxActivities { get; private set; }
        public IList<WeeklyStatusActivity> WeeklyFaxActivities { get; private set; }
        public IList<UserStatusActivity> UserFaxActivities { get; private set; }
        public IList<LineStatusActivity> LineFaxActivities { get; private set; }

        public FaxStatusReportDataSource(FaxActivityReportFilter filter, IList<DailyStatusActivity> dailyFaxActivities)
            : this(filter, dailyFaxActivities, null, null, null)
        {
        }

        public FaxStatusReportDataSource(FaxActivityReportFilter filter, IList<WeeklyStatusActivity> weeklyFaxActivities)
            : this(filter, null, weeklyFaxActivities, null, null)
        {
        }

        public FaxStatusReportDataSource(FaxActivityReportFilter filter, IList<UserStatusActivity> userFaxActivities)
            : this(filter, null, null, userFaxActivities, null)
        {
        }

        public FaxStatusReportDataSource(FaxActivityReportFilter filter, IList<LineStatusActivity> lineFaxActivities)
            : this(filter, null, null, null, lineFaxActivities)
        {
        }

        /// <summary>
        /// The lists are stored as given; any of them may be null and consumers must check.
        /// </summary>
        public FaxStatusReportDataSource(FaxActivityReportFilter filter, IList<DailyStatusActivity> dailyFaxActivities, IList<WeeklyStatusActivity> weeklyFaxActivities, IList<UserStatusActivity> userFaxActivities, IList<LineStatusActivity> lineFaxActivities)
            : base(filter)
        {
            DailyFaxActivities = dailyFaxActivities;
            WeeklyFaxActivities = weeklyFaxActivities;
            UserFaxActivities = userFaxActivities;
            LineFaxActivities = lineFaxActivities;
        }
    }
}
