using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorsaLix;
using TWS_Constants;
using TWS_Interfaces;
using TWS_Logger;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Change notices. A change is stored as a CUpdate document (What = the EUpdateWhat name,
    /// Parameter = the guid of the changed item, When = UTC time). Publish stores one and tells
    /// this process's subscribers at once; CheckUpdates, run by a timer from the first
    /// subscription on, tells them the notices stored since the last check (by any process).
    /// </summary>
    public class CUpdateController : IUpdateController
    {

        //donnees privees
        //--------------------------------------------------------
        private const int CHECK_PERIOD_MS = 10000;
        private readonly Dictionary<EUpdateWhat, List<Action<string>>> _subscribers = new Dictionary<EUpdateWhat, List<Action<string>>>();
        private DateTime _lastCheck = DateTime.UtcNow;
        private Timer _timer = null;


        //fonctions publiques
        //--------------------------------------------------------
        public void Subscribe(EUpdateWhat what, Action<string> callback)
        {
            lock (_subscribers)
            {
                if (!_subscribers.ContainsKey(what))
                {
                    _subscribers.Add(what, new List<Action<string>>());
                }
                _subscribers[what].Add(callback);

                if (_timer == null)
                {
                    _timer = new Timer(o => this.CheckUpdates(), null, CHECK_PERIOD_MS, CHECK_PERIOD_MS);
                }
            }
        }

        /// <summary>
        /// Stores the change notice and tells the subscribers of this process.
        /// </summary>
        public void Publish(EUpdateWhat what, string key)
        {
            var update = new CUpdate() { What = what.ToString(), When = DateTime.UtcNow, Parameter = key };
            CContext.Database.Save(update);
            this.notify(what, key);
        }

        /// <summary>
        /// Tells the subscribers the notices stored since the last check.
        /// </summary>
        public void CheckUpdates()
        {
            try
            {
                var since = _lastCheck;
                var now = DateTime.UtcNow;
                var updates = CContext.Database.Queryable<CUpdate>().Where(u => u.When > since).ToList();
                _lastCheck = now;

                foreach (var u in updates.OrderBy(u => u.When))
                {
                    EUpdateWhat what;
                    if (Enum.TryParse(u.What, out what))
                    {
                        this.notify(what, u.Parameter);
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }


        //fonctions privees
        //--------------------------------------------------------
        private void notify(EUpdateWhat what, string key)
        {
            Action<string>[] callbacks;
            lock (_subscribers)
            {
                if (!_subscribers.ContainsKey(what))
                {
                    return;
                }
                callbacks = _subscribers[what].ToArray();
            }
            foreach (var c in callbacks)
            {
                try
                {
                    c(key);
                }
                catch (Exception ex)
                {
                    CLogger.Error(ex);
                }
            }
        }
    }
}
