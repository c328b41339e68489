using System;
using LANDETRO.DorneNix.Utilities.Extensions;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
    [Serializable]
    public abstract class BaseActivityReportDataSource
    {
        public string GeneratedDate { get; set; }

        /// <summary>
        /// The generation stamp is fixed once, here, from the current UTC time shifted by utcOffset
        /// and formatted with the current culture's short date and short time patterns.
        /// </summary>
        public BaseActivityReportDataSource(int utcOffset)
        {
            string datetimeFormatString = string.Format("{0} {1}", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
            DateTime clientTime = DateTime.UtcNow.ToClientTime(utcOffset);

            GeneratedDate = clientTime.ToString(datetimeFormatString);
        }
    }
}
