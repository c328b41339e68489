using System;

namespace LANDETRO.DorneNix.Reporting.Reports.Filters
{
    [Serializable]
    public class BaseActivityReportFilter
    {
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public int UtcOffset { get; private set; }

        public Period Period { get; private set; }

        public String DateRangeString
        {
            get
            {
                return String.Format("{0} - {1}", StartDate.ToShortDateString(), EndDate.ToShortDateString());
            }
        }

        public BaseActivityReportFilter(DateTime startDate, DateTime endDate, int utcOffset)
        {
            StartDate = startDate;
            EndDate = endDate;
            UtcOffset = utcOffset;

            // Period is derived once here; the setters are private, so it cannot drift from the
            // dates.
            Period = GetPeriod(startDate, endDate);
        }

        private static Period GetPeriod(DateTime dateFrom, DateTime dateTo)
        {
            TimeSpan timeSpan = dateTo.Subtract(dateFrom);

            // The range is inclusive, so equal start and end dates count as one day; 1 to 7 Jan
            // gives 6 + 1 = 7 days and Day grouping.
            int days = timeSpan.Days + 1;

            // Negative ranges (end before start) also land here and get Day grouping.
            if (days <= 7)
            {
                return Period.Day;
            }

            if (days >= 8 && days <= 31)
            {
                return Period.Week;
            }

            // A leap year of 366 days still groups by month; 367 days or more groups by year.
            if (days >= 32 && days <= 366)
            {
                return Period.Month;
            }

            return Period.Year;
        }
    }
}
