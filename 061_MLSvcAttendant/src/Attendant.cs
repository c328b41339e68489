using System;
using System.Collections.Generic;
using System.IdentityModel.Policy;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Linq;
using LANDETRO.Directory.Base;

namespace ML.Svc.Attendant
{
    /// <summary>
    /// Runs what the enabled entries of &lt;root&gt;asettings.xml name. An entry is an element with the
    /// attribute Enabled and a child Path, the assembly file in the root folder. An entry with a
    /// child Service is a WCF service: the class named there is published over TCP with its
    /// Contract (an interface's full name) at net.tcp://localhost:Port/Name. Any other entry is a
    /// plug-in, created in its own AppDomain with &lt;Path&gt;.config as the configuration file.
    /// </summary>
    public class Attendant : MarshalByRefObject, IServiceHost
    {
        #region Variables
        private readonly string root;
        private readonly List<IServicePlugin> plugins = new List<IServicePlugin>();
        private readonly List<IServicePlugin> startedPlugins = new List<IServicePlugin>();
        private readonly List<ServiceHost> serviceHosts = new List<ServiceHost>();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the attendant of the given root folder.
        /// </summary>
        /// <param name="root">The root folder, ending with a separator.</param>
        public Attendant(string root)
        {
            this.root = root;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Loads, initializes and starts the enabled plug-ins and publishes the enabled services; an
        /// entry that fails is logged and the others go on.
        /// </summary>
        public void Start()
        {
            foreach (XElement entry in XDocument.Load(root + "asettings.xml").Root.Elements())
            {
                string path = (string)entry.Element("Path");
                if ((bool?)entry.Attribute("Enabled") != true)
                {
                    Logger.Instance.InfoForce("Attendant::Start: {0} is disabled", path);
                    continue;
                }

                try
                {
                    if (entry.Element("Service") != null)
                    {
                        Publish(entry, path);
                    }
                    else
                    {
                        Load(path);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("Attendant::Start: " + path, ex);
                }
            }
        }

        /// <summary>
        /// Stops the started plug-ins, disposes the loaded ones and closes the services.
        /// </summary>
        public void Stop()
        {
            foreach (IServicePlugin plugin in startedPlugins)
            {
                Logger.Instance.InfoForce("Attendant::Stop: {0}", plugin.GetPluginName());
                plugin.Stop();
            }

            foreach (IServicePlugin plugin in plugins)
            {
                IDisposable disposable = plugin as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            foreach (ServiceHost host in serviceHosts)
            {
                WCFPublisher.StopServiceHost(host);
                IDisposable disposable = host.SingletonInstance as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// The plug-ins hold the attendant for as long as they run.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        #endregion

        #region Private Methods
        private void Load(string path)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = root;
            setup.ConfigurationFile = root + path + ".config";
            AppDomain domain = AppDomain.CreateDomain(path, null, setup);
            PluginLoader loader = (PluginLoader)domain.CreateInstanceFromAndUnwrap(typeof(PluginLoader).Assembly.Location, typeof(PluginLoader).FullName);

            IServicePlugin plugin = loader.Create(root + path);
            plugins.Add(plugin);
            string name = plugin.GetPluginName();

            if (!plugin.Init(this))
            {
                Logger.Instance.Error("Attendant::Load: {0} ({1}) failed to initialize", name, path);
                return;
            }

            if (!plugin.Start())
            {
                Logger.Instance.Error("Attendant::Load: {0} ({1}) failed to start", name, path);
                return;
            }

            startedPlugins.Add(plugin);
            Logger.Instance.InfoForce("Attendant::Load: {0} ({1}) started", name, path);
        }

        private void Publish(XElement entry, string path)
        {
            Type serviceType = Assembly.LoadFrom(root + path).GetType((string)entry.Element("Service"), true);
            Type contractType = serviceType.GetInterface((string)entry.Element("Contract"));
            string name = (string)entry.Element("Name");

            // net.pipe does not work under Mono: TCP only.
            ServiceHost host = WCFPublisher.PublishAssemblyOverWCF(serviceType, contractType, new IAuthorizationPolicy[0], name, (int)entry.Element("Port"), false, false);
            if (host == null)
            {
                Logger.Instance.Error("Attendant::Publish: {0} ({1}) failed to publish", name, path);
                return;
            }

            serviceHosts.Add(host);
            Logger.Instance.InfoForce("Attendant::Publish: {0} ({1}) published", name, path);
        }
        #endregion
    }
}
