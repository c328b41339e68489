using System;

namespace LANDETRO.DorneNix.Utilities
{
    /// <summary>
    /// Date helpers for report ranges.
    /// </summary>
    public static class DateExtensions
    {
        /// <summary>
        /// The last moment of the day of the given date, e.g. 2024-03-17 23:59:59.9999999 for
        /// any time on 17 March 2024; range ends are compared inclusively.
        /// </summary>
        /// <param name="date">A time on the day.</param>
        /// <returns>The end of that day, of the same kind.</returns>
        public static DateTime GetEndDate(this DateTime date)
        {
            return date.Date.AddDays(1).AddTicks(-1);
        }
    }
}
