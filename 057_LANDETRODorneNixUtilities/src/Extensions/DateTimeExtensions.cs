using System;

namespace LANDETRO.DorneNix.Utilities.Extensions
{
    /// <summary>
    /// Conversions between server (UTC) time and a client's time. The offset is the client's
    /// difference from UTC in minutes, e.g. 120 for UTC+2.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// UTC time to the client's time.
        /// </summary>
        /// <param name="utcTime">A UTC time.</param>
        /// <param name="utcOffset">The client's offset from UTC in minutes.</param>
        public static DateTime ToClientTime(this DateTime utcTime, int utcOffset)
        {
            return utcTime.AddMinutes(utcOffset);
        }

        /// <summary>
        /// The client's time to UTC.
        /// </summary>
        /// <param name="clientTime">A time of the client.</param>
        /// <param name="utcOffset">The client's offset from UTC in minutes.</param>
        public static DateTime ToUtc(this DateTime clientTime, int utcOffset)
        {
            return clientTime.AddMinutes(-utcOffset);
        }

        /// <summary>
        /// The short date and the short time of the current culture, e.g. "3/17/2024 4:05 PM".
        /// </summary>
        /// <param name="value">The time.</param>
        public static string ToShortDateTimeString(this DateTime value)
        {
            return value.ToShortDateString() + " " + value.ToShortTimeString();
        }
    }
}
