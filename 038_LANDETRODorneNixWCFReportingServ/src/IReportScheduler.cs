using System;
using System.ServiceModel;

using LANDETRO.Common.WCF.Base;

namespace LANDETRO.DorneNix.WCF.Reporting.ServiceObjects
{
    /// <summary>
    /// Scheduler contract; faults are declared as plain Exception, so WCF callers receive them as
    /// FaultException&lt;Exception&gt;.
    /// </summary>
    [ServiceContract]
    public interface IReportScheduler : IServiceBaseCommon, IDisposable
    {
        [OperationContract]
        [FaultContract(typeof(Exception))]
        void CalculateNextJobRun();
    }
}
