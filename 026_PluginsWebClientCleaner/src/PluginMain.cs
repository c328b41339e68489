using System;
using System.Linq;
using System.IO;
using System.Threading;

using LANDETRO.DorneNix.Common;

using ML.Svc;

namespace Plugins.WebClientCleaner
{
    /// <summary>
    /// Scheduled cleaner for the portal temp folder; marshalled by reference so the host calls it
    /// across a remoting boundary.
    /// </summary>
    public class PluginMain : MarshalByRefObject, IServicePlugin, IDisposable
    {
        ICalendar calendar;
        private IServiceHost _host;
        private Timer _DailyTimer = null;
        private string _m = "AS.Plugins.WebClientCleaner";
        private bool disposedValue;
        private readonly object _timerLock = new object();
        private bool _running;

        internal string portalPath;

        /// <summary>
        /// Uses the system clock; the other constructor lets a fixed clock be supplied.
        /// </summary>
        public PluginMain() : this(new Calendar())
        {
        }

        public PluginMain(ICalendar calendar)
        {
            this.calendar = calendar;
        }


        /// <summary>
        /// Returns false, and creates no timer, when the temp folder is missing; Start and Stop
        /// then need a timer that was never created.
        /// </summary>
        public bool Init(IServiceHost host)
        {
            Logger.Instance.Info("WebClientCleanup::Init");
            portalPath = Path.Combine(FMDirectory.GetRootDirectory(), "WebUI");
            portalPath = Path.Combine(portalPath, "temp");

            if (!Directory.Exists(portalPath))
            {
                Logger.Instance.Error("WebClientCleanup::Init: Failed invalid portal temp path {0}", portalPath);
                return false;
            }
            Logger.Instance.Info("WebClientCleanup::Init Portal Temp Path {0}", portalPath);

            bool ret = true;
            this._host = host;
            try
            {
                // Created without a due time, so nothing runs until Start arms it.
                _DailyTimer = new Timer(dailyTimer_Elapsed);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("WebClientCleanup::Init: failed to create object(s).", ex);
                ret = false;
            }
            return ret;
        }

        public bool Start()
        {
            Logger.Instance.Info("WebClientCleanup::Start");
            bool ret = true;
            try
            {
                 // Fires one run right away; each run schedules the next itself.
                 lock (_timerLock)
                 {
                     _running = true;
                     _DailyTimer.Change(0, Timeout.Infinite);
                 }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("WebClientCleanup::Start::Exception:", ex);
                ret = false;
            }
            return ret;
        }

        public void Stop()
        {
            Logger.Instance.Info("WebClientCleanup::Stop");
            // Disarms the timer; a run already in progress is not interrupted.
            lock (_timerLock)
            {
                _running = false;
                _DailyTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        internal void DeleteFiles()
        {
            try
            {
                var dir = new DirectoryInfo(portalPath);
                // Compares local creation times with local time, and reads the clock again for
                // each file. A single failed delete aborts the rest of the batch.
                var expired = dir.GetFiles().Where(f => f.CreationTime < calendar.Now().AddHours(-24))
                                .ToList();
                expired.ForEach(f => {
                    f.Delete();
                });
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("WebClientCleanup::TimerElapser::Exception: ", ex);
            }
        }

        private void dailyTimer_Elapsed(object sender)
        {
            DeleteFiles();
            // Next run is 01:00 UTC tomorrow; a run at 13:30 UTC waits 11.5 h = 41,400,000 ms.
            DateTime nextRun = (calendar.UtcNow().Date).AddDays(1.0).AddHours(1.0);
            TimeSpan ts = nextRun.Subtract(calendar.UtcNow());
            long nextWakeupIntervalInMS = (long)ts.TotalMilliseconds;
            if (nextWakeupIntervalInMS <= 0)
                nextWakeupIntervalInMS = (long)TimeSpan.FromHours(24.0).TotalMilliseconds;

            Logger.Instance.Info("DailyTimer wakes up again in {0} milliseconds", nextWakeupIntervalInMS);
            // A period of 0 makes the timer fire once, so each run re-arms it.
            lock (_timerLock)
            {
                if (!_running || disposedValue)
                    return;
                _DailyTimer.Change(nextWakeupIntervalInMS, 0);
            }
        }

        public string GetPluginName()
        {
            return _m;
        }

        /// <summary>
        /// tell .NET that the 'lifetime hang' on this remoting object's instance is infinite.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            // Returning null gives the remoting lease no expiry, so the host keeps its proxy.
            return null;
        }


        ~PluginMain()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (_timerLock)
                    {
                        disposedValue = true;
                        if (_DailyTimer != null)
                            _DailyTimer.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
