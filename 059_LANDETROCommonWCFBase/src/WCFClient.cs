using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Linq;
using LANDETRO.Directory.Data;
using LANDETRO.DorneNix.Common;

namespace LANDETRO.Common.WCF.Base
{
    /// <summary>
    /// A client of a service the attendant publishes. The service is found in the attendant's
    /// settings (asettings.xml in the root folder): the entry whose Contract names
    /// <typeparamref name="TContract"/> gives its Name and Port, reached at
    /// net.tcp://localhost:Port/Name.
    /// </summary>
    /// <typeparam name="TContract">The service contract.</typeparam>
    /// <typeparam name="TInspector">The inspector of the messages sent.</typeparam>
    public class WCFClient<TContract, TInspector> : IDisposable
        where TInspector : IClientMessageInspector, new()
    {
        #region Variables
        private ChannelFactory<TContract> factory;
        #endregion

        #region Constructor
        /// <summary>
        /// Opens a channel to the service of <typeparamref name="TContract"/>.
        /// </summary>
        /// <param name="authentication">How the caller's account is presented to the service.</param>
        /// <exception cref="WCFException">The settings file is missing, unreadable, or has no entry for the contract.</exception>
        public WCFClient(Authentication authentication)
        {
            string settingsFile = FMDirectory.GetRootDirectory() + "asettings.xml";
            if (!File.Exists(settingsFile))
            {
                throw new WCFException(WCFError.WCFClientSettingsFileNotFound);
            }

            XElement service;
            try
            {
                service = XDocument.Load(settingsFile).Root.Elements().FirstOrDefault(e => (string)e.Element("Contract") == typeof(TContract).FullName);
            }
            catch (Exception ex)
            {
                throw new WCFException(WCFError.SettingsLoadFailed, ex);
            }

            if (service == null)
            {
                throw new WCFException(WCFError.TypeNotFound);
            }

            // The same binding as WCFPublisher's TCP endpoint.
            NetTcpBinding binding = new NetTcpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            factory = new ChannelFactory<TContract>(binding, new EndpointAddress(string.Format("net.tcp://localhost:{0}/{1}", (int)service.Element("Port"), (string)service.Element("Name"))));
            factory.Endpoint.Behaviors.Add(new InspectorBehavior(new TInspector()));
            factory.Credentials.Windows.AllowedImpersonationLevel = authentication == Authentication.Impersonation ? TokenImpersonationLevel.Impersonation
                : authentication == Authentication.Anonymous ? TokenImpersonationLevel.Anonymous : TokenImpersonationLevel.Identification;

            Client = factory.CreateChannel();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The channel to the service.
        /// </summary>
        public TContract Client { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Closes the channel, aborting it when closing fails.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ((IClientChannel)Client).Close();
                factory.Close();
            }
            catch (Exception)
            {
                factory.Abort();
            }
        }
        #endregion

        #region Private Classes
        /// <summary>
        /// Adds the inspector to the client's endpoint.
        /// </summary>
        private class InspectorBehavior : IEndpointBehavior
        {
            private readonly IClientMessageInspector inspector;

            public InspectorBehavior(IClientMessageInspector inspector)
            {
                this.inspector = inspector;
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(inspector);
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }
        #endregion
    }
}
