using System.Collections.Generic;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;

namespace LANDETRO.DorneNix.Reporting.Reports.Entities
{
    /// <summary>
    /// Holds one line's traffic grouped four ways: by day, status, user and week.
    /// </summary>
    public class LineTrafficActivity
    {
        public int Line { get; set;}
        public IList<DailyTrafficActivity> DailyActivities { get; set; }
        public IList<StatusTrafficActivity> StatusActivities { get; set; }
        public IList<UserTrafficActivity> UserActivities { get; set; }
        public IList<WeeklyTrafficActivity> WeeklyActivities { get; set; }
    }
}
