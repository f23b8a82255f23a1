/*
 * Keeps one observable list of waiting calls per phone queue, keyed by the queue's device number
 * and built once at construction, and drives a looping alert sound and per-call elapsed-time text
 * from those lists. Queue events carry an array of queued call items. Offered items are added or
 * replaced by call log id, starting a timer and the alert. Any other state removes the call,
 * deletes its timer and stops the sound once every queue is empty. Timer ticks rewrite the Timer
 * text of matching entries. Nothing happens until StartCallsQueuesSupervision subscribes the
 * handlers.
 */
using System;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using System.Collections.Generic;
using System.Media;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using TWS_ContextPO;
using TWS_Constants;
using TWS_Interface.Controllers;
using TWS_Interface.Views;
using TWS_Models;
using TWS_Models.Launch;
using TWS_Models.PhoneQueues;
using TWS_Logger;


namespace TWS_Controllers
{
    public class CCallQueueController : ICallQueueController
    {

        #region Variables Locales

        /// <summary>
        /// Used only as a DispatcherObject, to reach the thread that owns the bound collections; a
        /// view of any other type makes queue events be ignored and the alert play on the calling
        /// thread.
        /// </summary>
        ICallQueueView _view;
        SoundPlayer _player;

        /// <summary>
        /// Player song for alert call in queue
        /// </summary>
        public SoundPlayer Player
        {
            get
            {
                // Created on first use and then reused, so PlayLooping and Stop act on the same
                // player; the relative path is resolved against the process's current directory.
                if (_player == null)
                {
                    _player = new SoundPlayer(".\\Sound\\Alert_CallInQueue.wav");
                }

                return _player;
            }
        }

        /// <summary>
        /// Liste des queues téléphonique avec pour chaque queue, la liste des evenement de db
        /// </summary>
        Dictionary<string, ObservableCollection<ICallBinding>> _dicoQueueEvent = new Dictionary<string, ObservableCollection<ICallBinding>>();
        #endregion


        #region Constructeur
        /// <summary>
        /// COnstructeur
        /// </summary>
        public CCallQueueController()
        {
            try
            {
                // The queue list is read only here, so it must be loaded before this controller is
                // built. A null list throws in fillDicoQueue's foreach and is logged there,
                // leaving the dictionary empty so every lookup returns null.
                fillDicoQueue(CContextPO.Controllers.ListQueueController.CPhoneQueues);
            }
            catch (Exception ex)
            {
                CLogger.Error("CCallQueueController - constructor : " + ex.Message);
            }
        }

        private void fillDicoQueue(List<CPhoneQueueExt> queues)
        {
            try
            {
                foreach (CPhoneQueue queue in queues)
                {
                    // Indexer assignment rather than Add: a repeated device number replaces the
                    // earlier entry with a fresh empty collection instead of throwing.
                    _dicoQueueEvent[queue.Device.Number] = new ObservableCollection<ICallBinding>();
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion

        #region Methode Publiques

        /// <summary>
        /// permet de retourner la collection ICallEventBinding en focntion du numuéro de la file (ou null si file inexistante) 
        /// </summary>
        /// <param name="queueNumber"></param>
        /// <returns></returns>
        public ObservableCollection<ICallBinding> GetQueueCollection(string queueNumber)
        {
            // Null for an empty number, an unknown queue or a null entry; both callers below treat
            // null as a queue that is not supervised and skip their update.
            if (!string.IsNullOrEmpty(queueNumber) && _dicoQueueEvent.ContainsKey(queueNumber) && _dicoQueueEvent[queueNumber] != null)
            {
                return _dicoQueueEvent[queueNumber];
            }

            return null;
        }

        /// <summary>
        /// permet de définir la vue
        /// </summary>
        /// <param name="view">vue</param>
        public void SetView(ICallQueueView view)
        {
            _view = view;
        }
        #endregion

        #region EventGUID
        /// <summary>
        /// stop call event
        /// </summary>
        public void StopCallQueueEvent()
        {
            // Unlike StopCallsQueuesSupervision there are no null checks or catch, so a null
            // Events or TimersController throws to the caller; removing a handler that was never
            // added leaves the event unchanged.
            CContextPO.Controllers.Events.CallQueueEvent -= events_CallQueueEvent;
            CContextPO.Controllers.TimersController.TimersEvent -= TimersController_TimersEvent;
        }

        /// <summary>
        /// stop supervision files appelantes
        /// </summary>
        public void StopCallsQueuesSupervision()
        {
            try
            {
                if (CContextPO.Controllers.Events != null)
                    CContextPO.Controllers.Events.CallQueueEvent -= events_CallQueueEvent;

                if (CContextPO.Controllers.TimersController != null)
                    CContextPO.Controllers.TimersController.TimersEvent -= TimersController_TimersEvent;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        /// <summary>
        /// start supervision files appelantes
        /// </summary>
        public void StartCallsQueuesSupervision()
        {
            try
            {
                // Each call adds the handlers again, so two starts without a stop in between make
                // every event be handled twice.
                if (CContextPO.Controllers.Events != null)
                    CContextPO.Controllers.Events.CallQueueEvent += events_CallQueueEvent;

                if (CContextPO.Controllers.TimersController != null)
                    CContextPO.Controllers.TimersController.TimersEvent += TimersController_TimersEvent;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// mise à jour des timers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimersController_TimersEvent(object sender, EventArgs e)
        {
            try
            {
                // The sender must be the timers dictionary keyed by call log id; any other sender
                // fails the cast and is only logged.
                Dictionary<string, CTimer> dico = (Dictionary<string, CTimer>)sender;

                // Every entry of every queue is scanned for each timer key, so the cost grows as
                // timers times queued calls.
                foreach (string key in  dico.Keys)
                {
                    foreach (ObservableCollection<ICallBinding> listEventsCalls in _dicoQueueEvent.Values)
                    {
                        // The foreach casts each entry to CCallQueueEventBinding; an entry of
                        // another ICallBinding type throws, and the catch ends the whole update
                        // for this tick.
                        foreach (CCallQueueEventBinding item in listEventsCalls)
                        {
                            if (item.m_callLogId == key)
                            {
                                //on met a jour le timer
                                upTimer(dico, key, item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void upTimer(Dictionary<string, CTimer> dicoTimers, string key, CCallQueueEventBinding cceb)
        {
            try
            {
                // The mm\:ss format keeps only the minutes component (0 to 59) and the seconds: 75
                // s gives "01:15", and 1 h 2 min 5 s gives "02:05".
                if (cceb.m_callLogId == key)
                    cceb.Timer = dicoTimers[key].TimeSpanCall.ToString(@"mm\:ss");
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        void events_CallQueueEvent(object sender, EventArgs e)
        {
            try
            {
                DispatcherObject dispatcherObject = _view as DispatcherObject;
                // Returns early when the view is not a DispatcherObject or when the event is
                // raised on the view's own thread, so only events raised on another thread are
                // processed, each one marshalled onto the view's thread.
                if (dispatcherObject == null || dispatcherObject.CheckAccess())
                    return;

                //si je sui dans le thread achalndé
                CGenericQueuedCCo[] cgqccos = (CGenericQueuedCCo[])sender;
                // Invoke is synchronous, so each item is fully applied before the next is read and
                // adds and removes keep the array's order; null items are skipped.
                foreach (CGenericQueuedCCo cgqcco in cgqccos)
                {
                    if (cgqcco != null)
                    {
                        //ajout
                        if (cgqcco.m_ccoState == ECCoState.offered)
                        {
                            dispatcherObject.Dispatcher.Invoke(
                                  new Action(() =>
                                  {
                                      addOrUpdateDicoQueueEvent(cgqcco, cgqcco.m_ccoType == ECCoType.ECT_INCOMING_CALL);
                                  }));
                        }
                        //supprimer
                        else
                        {
                            dispatcherObject.Dispatcher.Invoke(
                                                            new Action(() =>
                                                            {
                                removeInDicoQueueEvent(cgqcco);
                            }));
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
        /// joue en boucle le son d'alerte d'un appel en file, si aucun appel n'est actif
        /// </summary>
        private void playSoundAlertOnIncomingCallInCallQueue()
        {
            CLogger.Debug("playSoundAlertOnIncomingCallInCallQueue enter");

            // The sound starts only if the config flag is set and no call is active (null or empty
            // ActiveCallEvent); when a call is active the queue entry is still added, just without
            // sound.
            if (CConfig.Instance.AlerterParameter.PlaySoundAlertOnIncomingCallInCallQueue)
            {
                if (CContextPO.Controllers.CallEventController.ActiveCallEvent == null 
                    || CContextPO.Controllers.CallEventController.ActiveCallEvent.Count < 1)
                {
                    DispatcherObject dispatcherObject = _view as DispatcherObject;
                    if (dispatcherObject == null || dispatcherObject.CheckAccess())
                    {
                        Player.PlayLooping();
                    }
                    else
                    {
                        // BeginInvoke queues the start without waiting; the loop then plays until
                        // StopCallQueueAlert calls Player.Stop.
                        dispatcherObject.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                Player.PlayLooping();
                                CLogger.Debug("Player.PlayLooping()");
                            })
                        );
                    }
                }
            }
            CLogger.Debug("playSoundAlertOnIncomingCallInCallQueue end");
        }

        /// <summary>
        /// removes the data in the dictionary
        /// </summary>
        private void removeInDicoQueueEvent(CGenericQueuedCCo cgqcco)
        {
            try
            {
                // An unknown queue skips the removal, but the timer is still deleted and the stop
                // check still runs.
                ObservableCollection<ICallBinding> observableCollection = GetQueueCollection(cgqcco.m_QueueConnections.m_deviceNumber);
                if (observableCollection != null && observableCollection.Count > 0)
                {
                    // Walks backwards so removals don't shift entries still to check; the Count >
                    // i test skips the first pass, where i equals Count and is past the end. Every
                    // entry with the call's log id goes.
                    for (int i = observableCollection.Count; i >= 0; i--)
                    {
                        if (observableCollection.Count > i && observableCollection[i] != null && observableCollection[i].m_callLogId == cgqcco.m_QueueConnections.m_callLogId)
                        {
                            observableCollection.Remove(observableCollection[i]);
                        }
                    }
                }

                //on supprime le timer
                CContextPO.Controllers.TimersController.DeleteTimer(cgqcco.m_QueueConnections.m_callLogId);

                //si il n'y a plus d'appele en cours on coupe le son
                StopCallQueueAlert();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Stops the alert song not a incoming call in the call queue
        /// </summary>
        private void StopCallQueueAlert()
        {
            // Stops only when every collection is empty: with queue A empty and queue B holding
            // one call, the loop breaks on B and the sound keeps playing.
            bool stop = true;
            foreach (ObservableCollection<ICallBinding> coll in _dicoQueueEvent.Values)
            {
                if (coll.Count > 0)
                {
                    stop = false;
                    break;
                }
            }

            //permet d'arrêter le son lorsqu'il n'y a plus aucun appele en cours 
            if (stop)
            {
                Player.Stop();
            }
        }

        /// <summary>
        /// Updates or adds the data in the the dictionary
        /// </summary>
        private void addOrUpdateDicoQueueEvent(CGenericQueuedCCo cgqcco, bool isIncomingCall)
        {
            try
            {
                // A call whose device number is not a supervised queue is ignored, so no binding,
                // timer or sound is created for it.
                if (_dicoQueueEvent != null && _dicoQueueEvent.Count > 0 && cgqcco != null && GetQueueCollection(cgqcco.m_QueueConnections.m_deviceNumber) != null)
                {
                    // Each update builds a fresh binding, so the current display preferences are
                    // stamped on every new or replacing entry.
                    CCallQueueEventBinding cCallEventBinding = CUtils.CopyObject<CCallQueueEventBinding, CGenericQueueConnection>(cgqcco.m_QueueConnections);
                    cCallEventBinding.DisplayContactInCall = CContextPO.Controllers.PreferenceController.DisplayContactInCall;
                    // The comparison maps anything other than true to false.
                    cCallEventBinding.IsLastNameFirst = CContextPO.Controllers.PreferenceController.IsLastNameFirst == true ? true : false;

                    addOrUpdateQueueCollection(cCallEventBinding);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        /// <summary>
        /// Adds or updates the data in the an ObservableCollection
        /// </summary>
        private void addOrUpdateQueueCollection(CCallQueueEventBinding cCallEventBinding)
        {
            try
            {
                ObservableCollection<ICallBinding> observableCollection = GetQueueCollection(cCallEventBinding.m_deviceNumber);
                bool isExiste = false;
                if (observableCollection != null)
                {
                    // Matching entries are replaced in place, so position and count stay the same
                    // and the collection raises a replace rather than an add.
                    for (int i = 0; i < observableCollection.Count; i++)
                    {
                        // On modifie le module de la liste
                        if (observableCollection[i].m_callLogId == cCallEventBinding.m_callLogId)
                        {
                            observableCollection[i] = cCallEventBinding;
                            isExiste = true;
                        }
                    }

                    // Only a call not yet listed starts a timer and the alert, so repeated offered
                    // events for the same call neither reset its elapsed time nor restart the
                    // sound.
                    if (!isExiste)
                    {
                        // sinon on l'ajout
                        observableCollection.Add(cCallEventBinding);
                        AddTimer(cCallEventBinding.m_callLogId, DateTime.Now);
                        playSoundAlertOnIncomingCallInCallQueue();
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error("CCallQueueController - addOrUpdateQueueCollection : " + ex.Message);
            }
        }

        private void AddTimer(string uid, DateTime timeStart)
        {
            // Without a timers controller no timer exists for the call, and its Timer text is
            // never updated.
            if (CContextPO.Controllers.TimersController != null)
            {
                CContextPO.Controllers.TimersController.AddTimer(uid);
            }
        }
        #endregion

    }
}
