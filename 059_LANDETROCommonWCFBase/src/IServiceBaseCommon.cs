using System.ServiceModel;

namespace LANDETRO.Common.WCF.Base
{
    /// <summary>
    /// The operation every service of the attendant answers, so a client can check that it is up.
    /// </summary>
    [ServiceContract]
    public interface IServiceBaseCommon
    {
        /// <summary>
        /// Returns when the service is reachable.
        /// </summary>
        [OperationContract]
        void Alive();
    }
}
