using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace LANDETRO.Common.WCF.Base
{
    /// <summary>
    /// Inspector of the messages a <see cref="WCFClient{TContract, TInspector}"/> sends. The caller's
    /// Windows account travels with the transport, so the messages pass unchanged.
    /// </summary>
    public class WindowsClientMessageInspector : IClientMessageInspector
    {
        /// <summary>
        /// Passes the request on unchanged.
        /// </summary>
        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            return null;
        }

        /// <summary>
        /// Passes the reply on unchanged.
        /// </summary>
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }
    }
}
