using System;
using System.Collections.Generic;

using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Reporting.Reports.Filters;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
    /// <summary>
    /// Use this class when creating a report for data distributed 
    /// between: 
    /// Users, 
    /// Days, 
    /// Weeks
    /// </summary>
    [Serializable]
    public class FaxUsageReportDataSource : BaseFaxActivityReportDataSource
    {
        //
        // Properties
        //
        public FaxActivitySummary Summary { get; set; }

        public IList<DailyTrafficActivity>
               DailyFaxActivities { get; set; }

        public IList<WeeklyTrafficActivity>
               WeeklyFaxActivities { get; set; }
        
        public IList<UserTrafficActivity>
               UserFaxActivities { get; set; }

        /// <summary>
        /// Sets only the daily list; the weekly and user lists stay null, so a report should read
        /// the list that matches the constructor used.
        /// </summary>
        public FaxUsageReportDataSource(FaxActivityReportFilter filter, 
                                        FaxActivitySummary summary, 
                                        IList<DailyTrafficActivity> dailyFaxActivities)
            : this(filter, 
                   summary, 
                   dailyFaxActivities, 
                   null, 
                   null)
        {
        }

        /// <summary>
        /// Same pattern for weekly data: the daily and user lists are passed as null.
        /// </summary>
        public FaxUsageReportDataSource(FaxActivityReportFilter filter,
                                        FaxActivitySummary summary,
                                        IList<WeeklyTrafficActivity> weeklyFaxActivities)
            : this(filter, 
                   summary, 
                   null, 
                   weeklyFaxActivities, 
                   null)
        {
        }

        /// <summary>
        /// Same pattern for per-user data: the daily and weekly lists are passed as null.
        /// </summary>
        public FaxUsageReportDataSource(FaxActivityReportFilter filter,
                                        FaxActivitySummary summary,
                                        IList<UserTrafficActivity> userFaxActivities)
            : this(filter, 
                   summary, 
                   null, 
                   null, 
                   userFaxActivities)
        {
        }

        /// <summary>
        /// All three lists may be set here, and none is checked for null or copied, so the caller's
        /// lists are stored as given.
        /// </summary>
        public FaxUsageReportDataSource(FaxActivityReportFilter filter,
                                        FaxActivitySummary summary, 
                                        IList<DailyTrafficActivity> dailyFaxActivities,
                                        IList<WeeklyTrafficActivity> weeklyFaxActivities,
                                        IList<UserTrafficActivity> userFaxActivities)
            : base(filter)
        {
            // Summary is stored as passed, even when null.
            Summary = summary;
            DailyFaxActivities = dailyFaxActivities;
            WeeklyFaxActivities = weeklyFaxActivities;
            UserFaxActivities = userFaxActivities;
        }
    }
}
