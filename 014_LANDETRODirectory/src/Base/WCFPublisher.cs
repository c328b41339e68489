using System;
using System.Collections.ObjectModel;
using System.IdentityModel.Policy;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace LANDETRO.Directory.Base
{
    /// <summary>Publishes a service over WCF using named pipes and, optionally, TCP.</summary>
    public static class WCFPublisher
    {
        #region Variables
        private static string category;

        /// <summary>
        /// Built on first use from the AppDomain name with "/" and "-" removed, then reused, so
        /// traces from different domains can be told apart.
        /// </summary>
        private static string CAT
        {
            get
            {
                if (string.IsNullOrWhiteSpace(category))
                {
                    category = "WCFPublisher" + Thread.GetDomain().FriendlyName.Replace("/", "").Replace("-", "");
                }

                return category;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>Closes the given host, aborting it when closing fails.</summary>
        /// <param name="host">The host to stop.</param>
        public static void StopServiceHost(ServiceHost host)
        {
            // Only an opened host is closed, waiting at most 3 seconds, and a host in any other
            // state is left alone. If Close throws, for example on timeout, the host is aborted to
            // release its channels.
            try
            {
                if (host != null && host.State == CommunicationState.Opened)
                {
                    host.Close(TimeSpan.FromSeconds(3));
                }
            }
            catch (Exception ex)
            {
                Diagnostic.DebugWarning("StopServiceHost: Unhandled error: [{0}] ", CAT, ex.ToString());

                if (host != null)
                {
                    host.Abort();
                }
            }
        }

        /// <summary>Creates and opens a service host for the given service and contract.</summary>
        /// <returns>The opened host, or null when publishing failed.</returns>
        public static ServiceHost PublishAssemblyOverWCF(Type serviceType, Type contractType, IAuthorizationPolicy[] authPolicy, string appName, int tcpPortNumber, bool tcpIdleTimeoutInfinite, bool mixedMode)
        {
            // Returns null instead of throwing on any failure, so callers must check the result.
            // The error text goes only to the trace.
            try
            {
                Diagnostic.Debug("PublishAssemblyOverWCF: Publishing for app name [{0}] >>", CAT, appName);

                Uri[] addresses = new Uri[tcpPortNumber > 0 ? 2 : 1];
                addresses[0] = new Uri(string.Format("net.pipe://localhost/{0}", appName));
                if (tcpPortNumber > 0)
                {
                    addresses[1] = new Uri(string.Format("net.tcp://localhost:{0}/{1}", tcpPortNumber, appName));
                }

                // A single instance serves every call. serviceType therefore needs a public
                // parameterless constructor, and WCF requires InstanceContextMode.Single on it for
                // Open to succeed.
                object serviceInstance = Activator.CreateInstance(serviceType);
                ServiceEndpoint endpoint;
                ServiceMetadataBehavior metadataBehavior;
                ServiceHost host = new ServiceHost(serviceInstance, addresses);

                // With TCP on, the pipe endpoint is added only in mixed mode. Without TCP, the
                // pipe endpoint is the only one.
                if (tcpPortNumber > 0)
                {
                    endpoint = EnableTCPBinding(contractType, tcpPortNumber, tcpIdleTimeoutInfinite, addresses[1], host);
                    Diagnostic.Debug("PublishAssemblyOverWCF: Enabled TCP Binding using the following address [{0}]", CAT, endpoint.ListenUri.AbsoluteUri);

                    if (mixedMode)
                    {
                        endpoint = EnableNetPipesBinding(contractType, addresses[0], host);
                        Diagnostic.Debug("PublishAssemblyOverWCF: Enabled Net Pipes Binding Mixed Mode using the following address [{0}]", CAT, endpoint.ListenUri.AbsoluteUri);
                    }
                }
                else
                {
                    endpoint = EnableNetPipesBinding(contractType, addresses[0], host);
                    Diagnostic.Debug("PublishAssemblyOverWCF: Enabled Net Pipes Binding using the following address [{0}]", CAT, endpoint.ListenUri.AbsoluteUri);
                }

                metadataBehavior = new ServiceMetadataBehavior();
                metadataBehavior.HttpGetEnabled = false;
                host.Description.Behaviors.Add(metadataBehavior);

                // In Custom mode WCF builds the caller's principal from these policies. authPolicy
                // must not be null, because ReadOnlyCollection rejects a null list.
                host.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
                host.Authorization.ExternalAuthorizationPolicies = new ReadOnlyCollection<IAuthorizationPolicy>(authPolicy);

                // Open comes last because endpoints, behaviors and authorization cannot change
                // once the host is open.
                host.Open();
                Diagnostic.Debug("PublishAssemblyOverWCF: ServiceHost opened <<", CAT, appName);

                return host;
            }
            catch (Exception ex)
            {
                Diagnostic.DebugError("PublishAssemblyOverWCF: Failed publishing assembly with error [{0}]", CAT, ex.ToString());
                return null;
            }
        }
        #endregion

        #region Private Methods
        private static ServiceEndpoint EnableNetPipesBinding(Type contractType, Uri address, ServiceHost wcfHost)
        {
            ServiceEndpoint endpoint = null;
            NetNamedPipeBinding binding = new NetNamedPipeBinding();

            // Raised to int.MaxValue so large replies are not rejected by the default quotas.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            endpoint = wcfHost.AddServiceEndpoint(contractType, binding, address);
            return endpoint;
        }

        private static ServiceEndpoint EnableTCPBinding(Type contractType, int tcpPortNumber, bool tcpIdleTimeoutInfinite, Uri address, ServiceHost wcfHost)
        {
            ServiceEndpoint endpoint = null;
            NetTcpBinding binding = new NetTcpBinding();

            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            // Infinite idle mode uses an unordered reliable session and sets both its inactivity
            // timeout and the receive timeout to TimeSpan.MaxValue, so idle TCP sessions are not
            // dropped.
            if (tcpIdleTimeoutInfinite)
            {
                binding.ReliableSession.Enabled = true;
                binding.ReliableSession.Ordered = false;
                binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
                binding.ReceiveTimeout = TimeSpan.MaxValue;
            }

            endpoint = wcfHost.AddServiceEndpoint(contractType, binding, address);
            return endpoint;
        }
        #endregion
    }
}
