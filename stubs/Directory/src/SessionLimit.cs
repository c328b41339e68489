// Stand-in for the maker's separate directory server, not the real thing: part of its WCF hosting.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Directory.StandIn
{
    /// <summary>
    /// Lifts the host's limits on concurrent sessions and calls. Under Mono a net.tcp session whose client has gone
    /// may stay counted until its receive timeout; at the default limit the host then stops taking new connections.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SessionLimitAttribute : Attribute, IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ChannelDispatcher dispatcher = dispatcherBase as ChannelDispatcher;
                if (dispatcher != null && dispatcher.ServiceThrottle != null)
                {
                    dispatcher.ServiceThrottle.MaxConcurrentSessions = 1000;
                    dispatcher.ServiceThrottle.MaxConcurrentCalls = 1000;
                    dispatcher.ServiceThrottle.MaxConcurrentInstances = 1000;
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
