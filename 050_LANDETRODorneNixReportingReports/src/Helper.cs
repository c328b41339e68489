using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Resources;
using LANDETRO.DorneNix.Reporting.Reports.ResourceFiles;
using System.Globalization;

namespace LANDETRO.DorneNix.Reporting.Reports
{
    class Helper
    {
        #region Localization

        /// <summary>
        /// Gets locolized string from Strings.resx
        /// </summary>
        public static string GetResourceString(string keyName)
        {
            ResourceManager stringManager = new ResourceManager(typeof(Strings));
            return stringManager.GetString(keyName);
        }

        #endregion

        /// <summary>
        /// Keys are month numbers 1 to 12, as DateTime.Month returns.
        /// </summary>
        public static IDictionary<int, string> GetMonthPeriods()
        {
            IDictionary<int, string> periods = new Dictionary<int, string>();
            periods.Add(1, Strings.Jan);
            periods.Add(2, Strings.Feb);
            periods.Add(3, Strings.Mar);
            periods.Add(4, Strings.Apr);
            periods.Add(5, Strings.May);
            periods.Add(6, Strings.Jun);
            periods.Add(7, Strings.Jul);
            periods.Add(8, Strings.Aug);
            periods.Add(9, Strings.Sep);
            periods.Add(10, Strings.Oct);
            periods.Add(11, Strings.Nov);
            periods.Add(12, Strings.Dec);

            return periods;
        }

        public static string GetPeriodDisplay(IDictionary<int, string> periods, Period period, DateTime date)
        {
            DateTimeFormatInfo info = DateTimeFormatInfo.CurrentInfo;

            switch (period)
            {
                case Period.Day:
                    return date.ToShortDateString();
                case Period.Week:
                    // Week number follows the current culture's calendar week rule and first day
                    // of week, so labels change with culture.
                    return string.Format("{0} {1} ({2})", Strings.Week, CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, info.CalendarWeekRule, info.FirstDayOfWeek), date.Year);
                case Period.Month:
                    // Month name comes from the translated table; periods must hold every month 1
                    // to 12 or this throws.
                    return string.Format("{0} {1}", periods[date.Month], date.Year);
                case Period.Year:
                default:
                    return date.Year.ToString();
            }
        }

        public static long GetPeriodKey(IDictionary<int, string> periods, Period period, DateTime date)
        {
            DateTimeFormatInfo info = DateTimeFormatInfo.CurrentInfo;

            switch (period)
            {
                case Period.Day:
                    return date.Ticks;
                case Period.Week:
                    // Week key is year followed by a two-digit week, e.g. 2024 week 3 gives
                    // 202403, so keys sort in calendar order. Weeks near New Year can carry the
                    // date's calendar year rather than the week's own year.
                    return int.Parse(date.Year +
                              CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, info.CalendarWeekRule, info.FirstDayOfWeek).ToString("00"));

                case Period.Month:
                    // Month key is year then two-digit month, e.g. March 2024 gives 202403; the
                    // same value can be a week key, so keys are only comparable within one period.
                    return int.Parse(date.Year.ToString() + date.Month.ToString("00"));

                case Period.Year:
                default:
                    return (long) date.Year;
            }
        }

        public static List<DateTime> GetAllPossibleDates(DateTime dateFrom, DateTime dateTo)
        {
            var result = new List<DateTime>();
            
            // Both ends are included; an end before the start gives an empty list. Time of day is
            // kept on every date.
            while (dateFrom <= dateTo)
            {
                result.Add(dateFrom);
                dateFrom = dateFrom.AddDays(1);
            }

            return result;
        }
}
}
