using System.ServiceModel;

namespace LANDETRO.Common.WCF.Base
{
    /// <summary>
    /// Base of the services the attendant publishes. The attendant hosts one instance of each
    /// service, which serves all calls at the same time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public abstract class WCFServiceBase
    {
        /// <summary>
        /// Answers <see cref="IServiceBaseCommon.Alive"/>; reaching it is the whole answer.
        /// </summary>
        public void Alive()
        {
        }
    }
}
