using System;
using ML.Svc;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.FM.ML.WSAPI.DBEngine.FB;
using LANDETRO.FM.ML.WSAPI.MSMQReceiver;
using LANDETRO.FM.ML.WSAPI.RetentionManager;
using LANDETRO.FM.ML.WSAPI.SendFaxSubmitter;
using LANDETRO.FM.ML.WSAPI.Notifications;
using LANDETRO.Common.Logging;
using System.Threading;
using System.ServiceModel;
using LANDETRO.FM.ML.WSAPI.Authentication;
using System.Configuration;

namespace LANDETRO.FM.ML.WSAPI.Host
{
    /// <summary>
    ///  Class that maintains the loading and unloading of the WSAPI plugin instance
    /// </summary>
    public class WSAPIHost : MarshalByRefObject, IServicePlugin
    {

        #region Globals
        
        protected static ILogger _log;
        private ServiceHost m_WSAPIserviceHost;
        private ServiceHost m_WSAPISMSserviceHost;
        private FMSendReceive m_WSAPIservice;
        private FMSMSSendReceive m_SMSWSAPIservice;
        private IDBReceiveFaxes m_dbengine;
        private IUserAuthentication m_LANDETROUserauthenticator;
        private IRetention m_retentionmanager;
        private IMSMQReceiver m_MQManager;
        private IMSMQMonitor m_MQMonitor;
        private ISendFax m_SendFaxEngine;
        private IEmailNotifications m_NotificationEngine;
        static WSAPIHost()
        {
            // The logging setup runs once per AppDomain before any instance exists, so every
            // instance shares this logger.
            LogManager.Initialize(@"HKEY_LOCAL_MACHINE\Software\LANDETRO Fax & Voice\DorneNix\Config");
            _log = LogManager.GetLogger("WSAPI_ATTENDANTPLUGIN");
        }

        #endregion

        /// <summary>
        /// Initializes the WSAPI plugin instance, but doesn't start it
        /// </summary>
        /// <param name="host">The host with which we'll interface with</param>
        /// <returns>true if initialization went fine, false otherwise</returns>
        public bool Init(IServiceHost host)
        {
            _log.Info("Initializing WSAPI");

            // Creates the database engine
            m_dbengine = new DBEngine.FB.DBEngine();
            
            // Create and initialize the user authentification engine
            m_LANDETROUserauthenticator = new LANDETROUserAuthentication();
            // Each failure returns at once, leaving the engines created so far in place; Start
            // must not be called after Init returns false.
            if (m_LANDETROUserauthenticator.Init() == false)
            {
                _log.Error("LANDETRO Usuer Authenticator failed to initialize");
                return false;
            }
            // The authenticator is closed right after a successful Init, yet the same instance is
            // still handed to both web services in Start, so those services must work with it in
            // this closed state.
            m_LANDETROUserauthenticator.Close();
            // Create and initialize the notification engine
            m_NotificationEngine = new NotificationEngine();
            if (m_NotificationEngine.Init() == false)
            {
                _log.Error("Notification Engine failed to initialize");
                return false;
            }


            // Create and initialize retention manager
            string retentionpath;
            // AppSettings returns null when the RetentionFolder key is absent, and that null is
            // passed on to Retention unchanged.
            retentionpath = System.Configuration.ConfigurationManager.AppSettings["RetentionFolder"];
            m_retentionmanager = new Retention(m_NotificationEngine, retentionpath);
            // Both database arguments are the same DBEngine, cast to its sending-faxes interface
            // for the second; the cast throws InvalidCastException rather than returning false if
            // DBEngine stops implementing IDBSendingFaxes.
            if (m_retentionmanager.Init(m_dbengine, (IDBSendingFaxes)m_dbengine, new TimeSpan(30, 0, 0, 0), new TimeSpan(5, 0, 0, 0)) == false)
            {
                _log.Error("Retention Manager failed to initialize");
                return false;
            }

            // Create and initialize MQQ Manager
            m_MQManager = new MQFaxReceiveConsumer();
            if (m_MQManager.Init(m_dbengine, m_retentionmanager) == false)
            {
                _log.Error("Message Queue manager (received faxes) failed to initialize");
                return false;
            }

            // Create and initialize MQQ Monitor
            m_MQMonitor = new MQMonitorConsumer();
            if (m_MQMonitor.Init((IDBSendingFaxes)m_dbengine) == false)
            {
                _log.Error("Monitor Message Queue failed to intialize");
                return false;
            }

            // Create and initialize the engine that will send the faxes
            m_SendFaxEngine = new SendFax();
            if (m_SendFaxEngine.Init((IDBSendingFaxes)m_dbengine) == false)
            {
                _log.Error("Sending Fax Engine failed to initialize");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the WSAPI plugin instance
        /// </summary>
        /// <returns>true if the plugin was started, false if it couldn't be started properly</returns>
        public bool Start()
        {
            // Start relies on Init having returned true, since it uses the engines Init created
            // without null checks.
            _log.Info("Starting WSAPI");

            // Start the MSMQ manager (Receive MQ)
            if (m_MQManager.Start() == false)
            {
                _log.Error("Failed starting main MQ manager");
                return false;
            }

            // Start the MSMQ monitor (Monitor MQ)
            if (m_MQMonitor.Start() == false)
            {
                _log.Error("Failed starting monitor MQ manager");
                return false;
            }

            // Start the retention manager
            if (m_retentionmanager.Start() == false)
            {
                _log.Error("Failed starting retention manager");
                return false;
            }


			// Each service host is opened in its own try so a failure is logged against the
			// service that failed; the queue readers and retention manager started above are left
			// running when false is returned.
			try
			{
                // Start the WSAPI object
                m_WSAPIservice = new FMSendReceive(m_dbengine, (IDBSendingFaxes)m_dbengine, m_SendFaxEngine, m_LANDETROUserauthenticator);
                // Passing an instance makes WCF host this single object for every call, so
                // FMSendReceive must be marked as a single-instance service and handle concurrent
                // requests itself.
                m_WSAPIserviceHost = new ServiceHost(m_WSAPIservice);
                m_WSAPIserviceHost.Open();
                // BaseAddresses come from configuration for the service type, so the logged
                // addresses show where clients must connect.
                foreach (var address in m_WSAPIserviceHost.BaseAddresses)
                    _log.InfoFormat("WSAPI service ready at {0}", address);
			}
			catch (Exception ex)
			{
                _log.ErrorFormat("Failed hosting WSAPI, exception: {0}", ex.Message);
                return false;
			}


            
            // The SMS host opens only after the fax host succeeded, so a failed Start can leave
            // the fax service published without the SMS one.
            try
            {
                // Start the SMS WSAPI object
                m_SMSWSAPIservice = new FMSMSSendReceive(m_SendFaxEngine, m_LANDETROUserauthenticator);
                m_WSAPISMSserviceHost = new ServiceHost(m_SMSWSAPIservice);
                m_WSAPISMSserviceHost.Open();
                foreach (var address in m_WSAPISMSserviceHost.BaseAddresses)
                    _log.InfoFormat("SMS WSAPI service ready at {0}", address);
			}
			catch (Exception ex)
			{
                _log.ErrorFormat("Failed hosting SMS WSAPI, exception: {0}", ex.Message);
                return false;
			}

			return true;
		}

		/// <summary>
		/// Stops the WSAPI plugin instance
		/// </summary>
		public void Stop()
		{
			// Stop calls the managers without null checks, so it must only run after Init has
			// created them; calling it after a failed or skipped Init throws
			// NullReferenceException.
			_log.Info("Stopping WSAPI");

            // Stop the MSMQ manager (Receive MQ)
            m_MQManager.Stop();

            // Stop the MSMQ monitor (Monitor MQ)
            m_MQMonitor.Stop();

            // Stop the retention manager
            m_retentionmanager.Stop();

            // The hosts are null if Start never reached them; one catch covers both closes, so an
            // exception from the fax host skips closing the SMS host.
            try
            {
                if (m_WSAPIserviceHost != null)
                    m_WSAPIserviceHost.Close();
                if (m_WSAPISMSserviceHost != null)
                    m_WSAPISMSserviceHost.Close();
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed closing WSAPI service host, exception: {0}", ex.Message);
            }
             
		}

		/// <summary>
		/// Returns the name of the plugin instance
		/// </summary>
		/// <returns>The name of the plugin</returns>
		public string GetPluginName()
		{
			return "FM WSAPI Service Host";
		}

        /// <summary>
        /// Overrides the Lifetime Service method to obtain an immortal instance of the class
        /// the reason we need this is because the .NET remoting object in charge of reseting the object 
        /// after being inactive for some time it is invoked from a totally different thread than the one in
        /// which the object was initialized.
        /// The previous object was initialized in the thread of the Tasklet and the reseting thread does not have
        /// its _log.name (log4net thread context), therefore when our service tried to use the _logger tries to
        /// monitors, which have not been initlized by the reseting thread = crash
        /// </summary>
        /// <returns>null</returns>
        public override object InitializeLifetimeService()
        {
            // Returning null gives this remoted object an infinite lease, so the remoting
            // infrastructure never collects it while the host still holds a proxy to it.
            return null;
        }

	}
}
