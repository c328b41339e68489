using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;
using System;
using System.Timers;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver
{
    /// <summary>
    /// Raises Alarm on a timer, every 5000 ms unless another interval is given.
    /// </summary>
    internal class FilePickUpScheduler : IScheduler
    {
        public bool Started { get; private set; }

        private readonly int _timerInterval;

        private System.Timers.Timer _stateTimer;

        public event SimpleCB Alarm;

        public FilePickUpScheduler(int interval = (1000 * 5))
        {
            _timerInterval = interval;
        }

        /// <summary>
        /// Not locked, unlike Stop.
        /// </summary>
        public void Start()
        {
            if (Started)
            {
                Logger.Instance.Warn("FilePickUpSechduler::Start: called but collector already started.");
                return;
            }

            Logger.Instance.Info("FilePickUpSechduler >> Started.");

            Started = true;
            _stateTimer = new System.Timers.Timer(_timerInterval);
            _stateTimer.Elapsed += InternalEvent;
            _stateTimer.Enabled = true;
        }

        public void Stop()
        {
            lock (this)
            {
                if (!Started)
                {
                    Logger.Instance.Warn("FilePickUpSechduler::Stop: called but collector not started.");
                    return;
                }

                _stateTimer.Enabled = false;
                _stateTimer.Dispose();
                _stateTimer = null;
                Started = false;

                Logger.Instance.Info("FilePickUpSechduler << Stopped.");
            }
        }

        private void InternalEvent(Object source, ElapsedEventArgs e)
        {
            Logger.Instance.InfoFormat("FilePickUpSechduler >>> ");

            // The lock keeps Stop from disposing the timer while a handler runs, and keeps
            // overlapping ticks from raising Alarm at the same time.
            lock (this)
            {
                // Started stays true while Alarm runs, so Start and Stop called from a handler
                // behave as they do elsewhere.
                if (source != _stateTimer)
                    return;
                if (Alarm != null)
                    Alarm();
            }

            Logger.Instance.InfoFormat("FilePickUpSechduler <<< ");
        }
    }
}
