using System;
using System.Collections.Generic;
using System.Threading;
using TWS_Interface.Controllers;
using TWS_Logger;
using TWS_Models;

namespace TWS_Controllers
{
    /// <summary>
    /// One timer per call log id. Every second the elapsed time of each timer is updated and
    /// TimersEvent is raised, on a thread-pool thread, with a copy of the timers dictionary (keyed by
    /// call log id) as sender.
    /// </summary>
    public class CTimersController : ITimersController
    {
        #region Variables

        private Dictionary<string, CTimer> _dicoTimers = new Dictionary<string, CTimer>();

        private Timer _timer;

        #endregion

        public event EventHandler TimersEvent;

        #region Constructor

        public CTimersController()
        {
            _timer = new Timer(onTick, null, 1000, 1000);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a timer for the call; a call that already has one keeps it, so the lists rebuilt
        /// on each call event do not restart their durations.
        /// </summary>
        public void AddTimer(string callLogId)
        {
            try
            {
                if (!string.IsNullOrEmpty(callLogId))
                {
                    lock (_dicoTimers)
                    {
                        if (!_dicoTimers.ContainsKey(callLogId))
                        {
                            _dicoTimers.Add(callLogId, new CTimer(callLogId) { Start = DateTime.Now, TimeSpanCall = TimeSpan.Zero });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Restarts the duration of a call from now (a ringing call that is answered).
        /// </summary>
        public void ResetTimer(string callLogId)
        {
            try
            {
                if (!string.IsNullOrEmpty(callLogId))
                {
                    lock (_dicoTimers)
                    {
                        CTimer timer;
                        if (_dicoTimers.TryGetValue(callLogId, out timer))
                        {
                            timer.Start = DateTime.Now;
                            timer.TimeSpanCall = TimeSpan.Zero;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        public void DeleteTimer(string callLogId)
        {
            try
            {
                if (!string.IsNullOrEmpty(callLogId))
                {
                    lock (_dicoTimers)
                    {
                        _dicoTimers.Remove(callLogId);
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion

        #region Private Methods

        private void onTick(object state)
        {
            try
            {
                Dictionary<string, CTimer> dicoTimers;
                lock (_dicoTimers)
                {
                    DateTime now = DateTime.Now;
                    foreach (CTimer timer in _dicoTimers.Values)
                    {
                        timer.TimeSpanCall = now - timer.Start;
                    }
                    // Subscribers walk the keys while calls may be added or removed: they get a copy.
                    dicoTimers = new Dictionary<string, CTimer>(_dicoTimers);
                }

                EventHandler handler = TimersEvent;
                if (handler != null)
                {
                    handler(dicoTimers, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion
    }
}
