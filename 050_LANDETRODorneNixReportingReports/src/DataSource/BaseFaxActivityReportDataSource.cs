using System;
using LANDETRO.DorneNix.Utilities.Extensions;
using LANDETRO.DorneNix.Reporting.Reports.Filters;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Reporting.Reports.Entities;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
    [Serializable]
    public abstract class BaseFaxActivityReportDataSource : BaseActivityReportDataSource
    {
        private FaxActivityReportFilter reportFilter;
        /// <summary>
        /// Setting null throws, so once constructed the filter is never null.
        /// </summary>
        public FaxActivityReportFilter ReportFilter
        {
            get { return reportFilter; }
            set { if (value == null) { throw new ArgumentNullException("ReportFilter"); } reportFilter = value; }
        }

        /// <summary>
        /// filter is dereferenced for UtcOffset before the setter's null check runs, so a null
        /// filter throws NullReferenceException rather than ArgumentNullException.
        /// </summary>
        public BaseFaxActivityReportDataSource(FaxActivityReportFilter filter)
            :base (filter.UtcOffset)
        {
            this.ReportFilter = filter;
        }       
    }
}
