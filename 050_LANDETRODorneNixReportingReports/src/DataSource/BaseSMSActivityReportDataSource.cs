using System;
using LANDETRO.DorneNix.Utilities.Extensions;
using LANDETRO.DorneNix.Reporting.Reports.Filters;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
    [Serializable]
    public abstract class BaseSMSActivityReportDataSource : BaseActivityReportDataSource
    {
        private SMSActivityReportFilter reportFilter;
        /// <summary>
        /// Setting null throws, so once constructed the filter is never null.
        /// </summary>
        public SMSActivityReportFilter ReportFilter
        {
            get { return reportFilter; }
            set { if (value == null) { throw new ArgumentNullException("ReportFilter"); } reportFilter = value; }
        }

        /// <summary>
        /// filter.UtcOffset is read before the setter's null check, so a null filter fails with
        /// NullReferenceException.
        /// </summary>
        public BaseSMSActivityReportDataSource(SMSActivityReportFilter filter)
            : base(filter.UtcOffset)
        {
            this.ReportFilter = filter;
        }
    }
}
