using System;

namespace Plugins.WebClientCleaner
{
    /// <summary>
    /// Abstracts the clock so cleanup and scheduling can run against fixed times.
    /// </summary>
    public interface ICalendar
    {
        DateTime Now();

        DateTime UtcNow();
    }

    public class Calendar : ICalendar
    {
        public DateTime Now()
        {
            return DateTime.Now;
        }
        public DateTime UtcNow()
        {
            return DateTime.UtcNow;
        }
    }
}
