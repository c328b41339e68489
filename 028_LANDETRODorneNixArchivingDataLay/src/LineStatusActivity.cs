using System;
using System.Collections.Generic;

namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Inbound and outbound counts for one line; Total is their sum on each read, e.g. 3 in and 5
    /// out gives 8.
    /// </summary>
    public class LineTrafficActivitySummary
    {
        public int Line { get; set; }
        public int TotalInbound { get; set; }
        public int TotalOutbound { get; set; }
        public int Total { get { return TotalInbound + TotalOutbound; } }
    }

    /// <summary>
    /// Counts for one status code, with the text to show beside it; Total adds inbound and
    /// outbound.
    /// </summary>
    public class StatusTrafficActivity
    {
        public int StatusCode { get; set; }
        public string DisplayStatus { get; set; }
        public int TotalInbound { get; set; }
        public int TotalOutbound { get; set; }
        public int Total { get { return TotalInbound + TotalOutbound; } }
    }

    /// <summary>
    /// Groups per-user counts under one line number; Activities may be null until set.
    /// </summary>
    public class LineAndUserTrafficActivity
    {
        public int Line { get; set; }
        public IList<UserTrafficActivity> Activities { get; set; }
    }

    /// <summary>
    /// Groups per-week counts under one line number; each entry carries its own week and year.
    /// </summary>
    public class LineAndWeekTrafficActivity
    {
        public int Line { get; set; }
        public IList<WeeklyTrafficActivity> Activities { get; set; }
    }

    /// <summary>
    /// Groups per-day counts under one line number.
    /// </summary>
    public class LineAndDayTrafficActivity
    {
        public int Line { get; set; }
        public IList<DailyTrafficActivity> Activities { get; set; }
    }

    /// <summary>
    /// Groups per-status counts under one line number.
    /// </summary>
    public class LineAndStatusTrafficActivity
    {
        public int Line { get; set; }
        public IList<StatusTrafficActivity> Activities { get; set; }
    }

    public class UserTrafficActivity
    {
        public string User { get; set; }
        public int TotalInbound { get; set; }
        public int TotalOutbound { get; set; }
        public int Total { get { return TotalInbound + TotalOutbound; } }
    }

    /// <summary>
    /// WeekNo is only meaningful together with Year, since week numbers repeat every year.
    /// </summary>
    public class WeeklyTrafficActivity
    {
        public int WeekNo { get; set; }
        public int Year { get; set; }
        public int TotalInbound { get; set; }
        public int TotalOutbound { get; set; }
        public int Total { get { return TotalInbound + TotalOutbound; } }
    }

    public class DailyTrafficActivity
    {
        public DateTime Date { get; set; }
        public int TotalInbound { get; set; }
        public int TotalOutbound { get; set; }
        public int Total { get { return TotalInbound + TotalOutbound; } }
    }

    /// <summary>
    /// Success and failure counts for one week; Total is their sum, so a row with 2 sent and 1
    /// failed has a Total of 3.
    /// </summary>
    public class WeeklyStatusActivity
    {
        public int WeekNo { get; set; }
        public int Year { get; set; }
        public int TotalSuccess { get; set; }
        public int TotalFail { get; set; }
        public int Total { get { return TotalSuccess + TotalFail; } }
    }

    /// <summary>
    /// Success and failure counts for one user; Total adds both.
    /// </summary>
    public class UserStatusActivity
    {
        public string User { get; set; }
        public int TotalSuccess { get; set; }
        public int TotalFail { get; set; }
        public int Total { get { return TotalSuccess + TotalFail; } }
    }

    /// <summary>
    /// Success and failure counts for one day; Total adds both.
    /// </summary>
    public class DailyStatusActivity
    {
        public DateTime Date { get; set; }
        public int TotalSuccess { get; set; }
        public int TotalFail { get; set; }
        public int Total { get { return TotalSuccess + TotalFail; } }
    }

    /// <summary>
    /// Success and failure counts for one line; Total adds both.
    /// </summary>
    public class LineStatusActivity
    {
        public int Line { get; set; }
        public int TotalSuccess { get; set; }
        public int TotalFail { get; set; }
        public int Total { get { return TotalSuccess + TotalFail; } }
    }
}
