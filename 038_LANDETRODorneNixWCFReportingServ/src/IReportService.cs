using System;
using System.Collections.Generic;
using System.ServiceModel;

using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.Settings;

namespace LANDETRO.DorneNix.WCF.Reporting.ServiceObjects
{
    [ServiceContract]
    public interface IReportService : IServiceBaseCommon, IDisposable
    {
        /// <summary>
        /// Returns one chunk of the report at offset, at most size bytes; completed turns true once
        /// the final chunk has been returned.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        byte[] GetPartialReport(
           Culture culture,
           string reportName,
           ReportType reportType,
           ReportExportFormat exportFormat,
           DateRange periodDates,
           IList<ReportFilter> reportFilters,
           Guid reportId,
           int size,
           int offset,
           out bool completed);

        /// <summary>
        /// Mails a usage report; the attachment bytes are supplied by the caller, in exportFormat.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void SendUsageEmail(
           Culture culture,
           string emailTo,
           string reportName,
           ReportType reportType,
           DateRange periodDates,
           IList<ReportFilter> reportFilters,
           byte[] attachment,
           ReportExportFormat exportFormat);
    }
}
