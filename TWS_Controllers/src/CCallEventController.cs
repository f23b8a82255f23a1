/*
 * Keeps three observable lists of call bindings (active, incoming and held) in step with
 * call-control events, and drives the call buttons of an attached view. Each call event carries an
 * array of CGenericCCo. The handler marshals it onto the view's dispatcher thread, where
 * upDateCallEvent rebuilds all three lists from scratch. It sorts each connection by its CCo state
 * and updates timers, queue lists, relation calls and transfer rights in other controllers reached
 * through CContextPO. A separate timer event writes each call's elapsed time into the matching
 * binding by call log id, and public helpers read the rebuilt lists to find the held or
 * established connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TWS_Interface.Controllers;
using TWS_Constants;
using DorsaLix;
using TWS_Interface.Views;
using System.Threading;
using TWS_Models;
using TWS_Logger;
using Telvirex.TWS.GenericClass;
using TWS_ContextPO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;


namespace TWS_Controllers
{
    /// <summary>
    /// Raises PropertyChanged when a whole list is replaced; item additions and removals are
    /// reported by the ObservableCollection instances themselves.
    /// </summary>
    public class CCallEventController : ICallEventController, INotifyPropertyChanged
    {
        #region variables

        /// <summary>
        /// Connections of active CCos: non-held ones come first and a held one is appended after
        /// them, so index 0 is the entry ActiveCallsButtons inspects.
        /// </summary>
        private ObservableCollection<ICallBinding> _activeCallEvent = new ObservableCollection<ICallBinding>();
        /// <summary>
        /// Connections of CCos in the offered state, filled only by upDateCallEvent.
        /// </summary>
        private ObservableCollection<ICallBinding> _incomingCallEvent = new ObservableCollection<ICallBinding>();
        /// <summary>
        /// Connections of held CCos, including every leg of a held double call.
        /// </summary>
        private ObservableCollection<ICallBinding> _holdCallEvent = new ObservableCollection<ICallBinding>();
        /// <summary>
        /// Cached result of RetrieveCallConnectionID, kept between reads, so it still holds the
        /// last held connection id seen after that call has left ActiveCallEvent.
        /// </summary>
        private string _retrieveCallConnectionID = "";

        #endregion

        #region properties

        public ObservableCollection<ICallBinding> ActiveCallEvent
        {
            get
            {
                // The lock is taken on the collection instance itself and covers only reading the
                // reference, not a caller's later enumeration of it.
                lock (_activeCallEvent)
                {
                    return this._activeCallEvent; ;
                }
            }
            set
            {
                // The lock is on the instance held before assignment; the new collection is then
                // announced so bindings switch to it.
                lock (_activeCallEvent)
                {
                    this._activeCallEvent = value;
                    OnPropertyChanged("ActiveCallEvent");
                }
            }
        }

        public ObservableCollection<ICallBinding> IncomingCallEvent
        {
            get
            {
                lock (_incomingCallEvent)
                {
                    return this._incomingCallEvent;
                }
            }
            set
            {
                lock (_incomingCallEvent)
                {
                    this._incomingCallEvent = value;
                    OnPropertyChanged("IncomingCallEvent");
                }
            }
        }

        public ObservableCollection<ICallBinding> HoldCallEvent
        {
            get
            {
                lock (_holdCallEvent)
                {
                    return this._holdCallEvent;
                }
            }
            set
            {
                lock (_holdCallEvent)
                {
                    this._holdCallEvent = value;
                    OnPropertyChanged("HoldCallEvent");
                }
            }
        }

        public string RetrieveCallConnectionID
        {
            get
            {
                // Scans every active entry and keeps the connection id of the last one in the held
                // state; entries [held X, established Y, held Z] give Z. With no held entry the
                // cached value is returned unchanged, which is an empty string until a held entry
                // has been found once.
                if (ActiveCallEvent.Count > 0)
                {
                    // The foreach casts each entry to CGenericConnection, so an entry not of that
                    // type, or derived from it, throws InvalidCastException.
                    foreach (CGenericConnection cgc in ActiveCallEvent)
                    {
                        if (cgc.m_currentState == EConnectionState.CallStateHeld)
                        {
                            _retrieveCallConnectionID = cgc.m_connectionId;
                        }
                    }
                }
                return _retrieveCallConnectionID;
            }
        }

        #endregion

        /// <summary>
        /// Receives the button states; it is null until SetView is called, and then events are
        /// handled on the raising thread and the button update throws and is logged.
        /// </summary>
        private ICallEventView _view;

        /// <summary>
        /// Subscribes to call and timer events only if those controllers already exist in
        /// CContextPO when this controller is built; a controller created later is not subscribed
        /// to here.
        /// </summary>
        public CCallEventController()
        {
            if (CContextPO.Controllers.Events != null)
            {
                CContextPO.Controllers.Events.CallEvent += new EventHandler(Events_CallEvent);
            }
            if (CContextPO.Controllers.TimersController != null)
            {
                CContextPO.Controllers.TimersController.TimersEvent += TimersController_TimersEvent;
            }
        }

        /// <summary>
        /// The sender is the timer dictionary keyed by call log id, and a sender of another type
        /// fails the cast and is logged. Every key is checked against every entry of the three
        /// lists, so the work grows with timers times calls.
        /// </summary>
        private void TimersController_TimersEvent(object sender, EventArgs e)
        {
            try
            {
                Dictionary<string, CTimer> dicoTimers = (Dictionary<string, CTimer>)sender;
                foreach (string key in dicoTimers.Keys)
                {
                    foreach (ICallBinding cceb in ActiveCallEvent)
                    {
                        upTimer(dicoTimers, key, cceb);
                    }
                    foreach (ICallBinding cceb in IncomingCallEvent)
                    {
                        upTimer(dicoTimers, key, cceb);
                    }
                    foreach (ICallBinding cceb in HoldCallEvent)
                    {
                        upTimer(dicoTimers, key, cceb);
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Copies a timer's elapsed time into the binding whose call log id equals the key;
        /// bindings with other ids are left untouched.
        /// </summary>
        private void upTimer(Dictionary<string, CTimer> dicoTimers, string key, ICallBinding cceb)
        {
            try
            {
                if (cceb.m_callLogId == key)
                {
                    // The "mm\\:ss" format shows only the minutes and seconds components, so an
                    // elapsed time of 1 h 02 min 05 s is displayed as 02:05.
                    cceb.Timer = dicoTimers[key].TimeSpanCall.ToString("mm\\:ss");
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #region members methods

        private void OnCallEvent(CGenericCCo[] sender)
        {
            try
            {
                CLogger.Info("CCallEventController - Receive Event by messaging 0" + DateTime.Now.ToString("HH:mm:ss.fff"));

                var dispatchObject = _view as DispatcherObject;
                if (dispatchObject != null && !dispatchObject.CheckAccess())
                {
                    dispatchObject.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.upDateCallEvent(sender);

                    }));
                }
                else
                {

                    this.upDateCallEvent(sender);
                }
                
                CLogger.Info("CCallEventController - Receive Event by messaging 1" + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
           
        }

        private static CCheckDoubleCallEvent _verificationRECList = new CCheckDoubleCallEvent();

        /// <summary>
        /// Handles call events from the events controller; the sender is the array of CGenericCCo
        /// describing the user's current calls.
        /// </summary>
        private void Events_CallEvent(object sender, EventArgs e)
        {
            try
            {                
                CLogger.Info("CCallEventController - Receive Event");

                // The lists are bound to the view, so they are changed on its dispatcher thread.
                // Invoke with Send priority blocks the raising thread until the update has run, so
                // the next event from that thread cannot start before this one ends.
                var dispatchObject = _view as DispatcherObject;
                if (dispatchObject != null && !dispatchObject.CheckAccess())
                {
                    dispatchObject.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
                    {
                        this.upDateCallEvent((CGenericCCo[])sender);

                    }));
                }
                else
                {

                    // Without a view, or when already on its thread, the update runs directly; a
                    // sender that is not a CGenericCCo array throws InvalidCastException here,
                    // which is logged.
                    this.upDateCallEvent((CGenericCCo[])sender);
                }                                       
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }                     
        }

        /// <summary>
        /// Rebuilds all three lists from one event. Nothing changes when the array is empty or when
        /// the first connection of the first CCo belongs to a user other than the logged-in
        /// profile. Otherwise the old lists drive timer resets, are cleared, and are refilled CCo
        /// by CCo according to ECCoState, after which the buttons are recomputed. An exception
        /// stops processing of the rest of the array and only its message is logged.
        /// </summary>
        private void upDateCallEvent(CGenericCCo[] cgccoc)
        {
            CLogger.Info("CCallEventController - upDateCallEvent ------------------- Start --------------------" + DateTime.Now.ToString("HH:mm:ss.fff"));
            try
            {
                // Only the first connection of the first CCo is compared with the profile's user
                // guid; the remaining CCos are not checked. A first CCo with no connections throws
                // and is logged.
                if (cgccoc.Length != 0 && CDataUtils.UserProfile.User.Guid == cgccoc[0].m_Connections[0].m_userGuid)                
                {

                    // Must run before ClearCallsCollection, because it looks each call up in the
                    // old active and incoming lists to see whether it was alerting.
                    resetTimer(cgccoc);

                    // The lists are rebuilt rather than patched, so a call absent from this event
                    // disappears from them.
                    ClearCallsCollection();

                    // Transfer rights are withdrawn here and granted again below only for an
                    // active CCo with a single established connection.
                    CContextPO.Controllers.ContactsController.SetCanTransfert(null);
                    CContextPO.Controllers.Search.SetCanTransfert(null);
                    CContextPO.Controllers.RelationCallsController.SetCanTransfert(null);

                    foreach (CGenericCCo cgcco in cgccoc)
                    {
                        // Skips a CCo whose first connection has exactly two users, both null.
                        if (cgcco.m_Connections[0].m_Users != null && cgcco.m_Connections[0].m_Users.Length == 2 && cgcco.m_Connections[0].m_Users[0] == null && cgcco.m_Connections[0].m_Users[1] == null)
                        {
                            continue;
                        }
                        CCallEventBinding cceb = null;
                        // A held double call puts every one of its connections, marked
                        // IsDoubleCall, into the held list.
                        if (cgcco.m_ccoType == ECCoType.doubleCall && cgcco.m_ccoState == ECCoState.held)
                        {
                            foreach (CGenericConnection cgc in cgcco.m_Connections)
                            {
                                CCallEventBinding ccebhDC = CUtils.CopyObject<CCallEventBinding, CGenericConnection>(cgc);
                                ccebhDC.IsDoubleCall = true;
                                ccebhDC.DisplayContactInCall = CContextPO.Controllers.PreferenceController.DisplayContactInCall;
                                // Yields false unless the preference is exactly true.
                                ccebhDC.IsLastNameFirst = CContextPO.Controllers.PreferenceController.IsLastNameFirst == true ? true : false;
                                AddInCallEventCollection(ccebhDC, HoldCallEvent);
                            }
                            // Applies the held-double-call button set at once; the call after the
                            // loop recomputes the buttons from ActiveCallEvent.
                            ActiveCallsButtons(true);
                        }
                        else if (cgcco.m_ccoState == ECCoState.active)
                        {
                            CLogger.Info("CCallEventController - upDateCallEvent - Active 0" + DateTime.Now.ToString("HH:mm:ss.fff"));
                            foreach (CGenericConnection cgc in cgcco.m_Connections)
                            {
                                // Each connection of an active CCo is first removed from the queue
                                // list of its last redirecting user.
                                ClearInCallsQueues(cgc);

                                // A held connection is kept aside in cceb and appended after the
                                // loop, so it follows the non-held ones; with several held
                                // connections only the last is kept. Connections [held A,
                                // established B] give the list [B, A].
                                if (cgc.m_currentState == EConnectionState.CallStateHeld)
                                {
                                    cceb = CUtils.CopyObject<CCallEventBinding, CGenericConnection>(cgc);
                                    cceb.IsDoubleCall = false;
                                    cceb.DisplayContactInCall = CContextPO.Controllers.PreferenceController.DisplayContactInCall;
                                    cceb.IsLastNameFirst = CContextPO.Controllers.PreferenceController.IsLastNameFirst == true ? true : false;
                                }
                                else
                                {
                                    // Because the list was just cleared, relation calls are loaded
                                    // only for the first non-held connection added during this
                                    // event, and only when relation calls are authorized.
                                    if (ActiveCallEvent.Count == 0 && CContextPO.Controllers.RelationCallsController != null && CContextPO.Controllers.PreferenceController.AuthorizeRC )
                                    {
                                        // An outgoing call that is still alerting, or a connection
                                        // without a first user, clears relation calls by loading
                                        // with a null contact.
                                        if (cgc.m_Users[0] != null && !(cgc.m_connectionDirection == EConnectionDirection.ConnectionDirectionOutgoing && cgc.m_currentState == EConnectionState.CallStateAlerting))
                                        {
                                            // The contact key is the person guid, falling back to
                                            // the public user number when either the person guid
                                            // or the domain guid is empty.
                                            string idContact = cgc.m_Users[0].PersonGuid;
                                            if (String.IsNullOrEmpty(idContact) || String.IsNullOrEmpty(cgc.m_Users[0].DomainGuid))
                                            {
                                                idContact = cgc.m_Users[0].m_publicUserNumber;
                                            }

                                            // An outgoing call loads relations when the outgoing
                                            // display preference is set. Otherwise an established
                                            // call loads them when the answer display preference
                                            // is set, and each case passes its own activate flag.
                                            // A connection matching neither case loads nothing.
                                            if (cgc.m_connectionDirection == EConnectionDirection.ConnectionDirectionOutgoing && CContextPO.Controllers.PreferenceController.IsDisplayRCOnOutgoingCall)
                                            {
                                                CContextPO.Controllers.RelationCallsController.LoadRelationCalls(idContact, CContextPO.Controllers.PreferenceController.IsActivateRCOnOutgoingCall);
                                            }
                                            else if (cgc.m_currentState == EConnectionState.CallStateEstablished && CContextPO.Controllers.PreferenceController.IsDisplayRCOnAnswerCall)
                                            {
                                                CContextPO.Controllers.RelationCallsController.LoadRelationCalls(idContact, CContextPO.Controllers.PreferenceController.IsActivateRCOnAnswerCall);
                                            }
                                        }
                                        else
                                        {
                                            CContextPO.Controllers.RelationCallsController.LoadRelationCalls(null, false);
                                        }
                                    }

                                    CCallEventBinding ccebCall = CUtils.CopyObject<CCallEventBinding, CGenericConnection>(cgc);
                                    ccebCall.IsDoubleCall = false;
                                    ccebCall.DisplayContactInCall = CContextPO.Controllers.PreferenceController.DisplayContactInCall;
                                    ccebCall.IsLastNameFirst = CContextPO.Controllers.PreferenceController.IsLastNameFirst == true ? true : false;
                                    AddInCallEventCollection(ccebCall, ActiveCallEvent);
                                }
                            }
                            if (cceb != null)
                            {
                                AddInCallEventCollection(cceb, ActiveCallEvent);
                            }

                            // Transfer is granted only when the CCo has exactly one connection and
                            // it is established; its users go to the contacts and search
                            // controllers and the connection itself to the relation calls
                            // controller.
                            if (cgcco.m_Connections != null && cgcco.m_Connections.Length == 1 && cgcco.m_Connections[0].m_currentState == EConnectionState.CallStateEstablished)
                            {
                                CContextPO.Controllers.ContactsController.SetCanTransfert(cgcco.m_Connections[0].m_Users);
                                CContextPO.Controllers.Search.SetCanTransfert(cgcco.m_Connections[0].m_Users);
                                CContextPO.Controllers.RelationCallsController.SetCanTransfert(cgcco.m_Connections[0]);
                            }

                            // Every active CCo stops the call queue controller's player.
                            stopCallQueueAlert();
                        }
                        else if (cgcco.m_ccoState == ECCoState.offered)
                        {
                            // Offered connections all go to the incoming list, whatever their
                            // connection state.
                            foreach (CGenericConnection cgc in cgcco.m_Connections)
                            {
                                cceb = CUtils.CopyObject<CCallEventBinding, CGenericConnection>(cgc);
                                cceb.IsDoubleCall = false;
                                cceb.DisplayContactInCall = CContextPO.Controllers.PreferenceController.DisplayContactInCall;
                                cceb.IsLastNameFirst = CContextPO.Controllers.PreferenceController.IsLastNameFirst == true ? true : false;
                                AddInCallEventCollection(cceb, IncomingCallEvent);
                            }
                        }
                        else if (cgcco.m_ccoState == ECCoState.held)
                        {
                            // Every held connection goes to the held list except one that is
                            // incoming, alerting and has the intrude reason all at once; each
                            // connection added also clears the relation calls.
                            foreach (CGenericConnection cgc in cgcco.m_Connections)
                            {
                                //CALCCOSI_848 add below condition for display relation call on consult direct call
                                if (cgc.m_currentReason != EStateReason.intrude || cgc.m_currentState != EConnectionState.CallStateAlerting || cgc.m_connectionDirection != EConnectionDirection.ConnectionDirectionIncoming)
                                {
                                    cceb = CUtils.CopyObject<CCallEventBinding, CGenericConnection>(cgc);
                                    cceb.IsDoubleCall = false;
                                    cceb.DisplayContactInCall = CContextPO.Controllers.PreferenceController.DisplayContactInCall;
                                    cceb.IsLastNameFirst = CContextPO.Controllers.PreferenceController.IsLastNameFirst == true ? true : false;
                                    AddInCallEventCollection(cceb, HoldCallEvent);
                                    CContextPO.Controllers.RelationCallsController.LoadRelationCalls(null, false);
                                }
                            }
                        }
                        else if (cgcco.m_ccoState == ECCoState.idle)
                        {
                            // An idle CCo adds nothing to the lists: for each connection the timer
                            // of its call log id is deleted, relation calls are cleared and the
                            // call leaves its queue list.
                            foreach (CGenericConnection cgc in cgcco.m_Connections)
                            {
                                CContextPO.Controllers.TimersController.DeleteTimer(cgc.m_callLogId);

                                CContextPO.Controllers.RelationCallsController.LoadRelationCalls(null, false);

                                ClearInCallsQueues(cgc);
                            }
                        }
                    }
                    ActiveCallsButtons();
                }
            }
            catch (Exception ex)
            {
                CLogger.Error("CCallEventController - upDateCallEvent - Error : " + ex.Message);
                
            }
            CLogger.Info("CCallEventController - upDateCallEvent ------------------- End --------------------" + DateTime.Now.ToString("HH:mm:ss.fff"));
        }
       
        private static void stopCallQueueAlert()
        {
            CContextPO.Controllers.CallQueueController.Player.Stop();
        }

        /// <summary>
        /// Empties the three lists in place, so bound views see the removals, and clears the
        /// relation call contacts when relation calls are authorized and that controller exists.
        /// </summary>
        public void ClearCallsCollection()
        {

            try
            {
                ActiveCallEvent.Clear();
                IncomingCallEvent.Clear();
                HoldCallEvent.Clear();
                if (CContextPO.Controllers.PreferenceController.AuthorizeRC && CContextPO.Controllers.RelationCallsController != null)
                {
                    CContextPO.Controllers.RelationCallsController.ContactsRelationsCalls.Clear();
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Finds the queue list by the public number of the connection's last redirecting user and
        /// removes the call from it; it does nothing without a call queue controller, a redirecting
        /// user or a matching queue.
        /// </summary>
        private void ClearInCallsQueues(CGenericConnection cgc)
        {

            try
            {
                if (CContextPO.Controllers.CallQueueController != null && cgc.genericLastRedirectedUser != null)
                {
                    //find queue
                    ObservableCollection<ICallBinding> queue = CContextPO.Controllers.CallQueueController.GetQueueCollection(cgc.genericLastRedirectedUser.m_publicUserNumber);
                    if (queue != null)
                    {
                        removeCallInCallsQueue(queue, cgc);
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        /// <summary>
        /// Removes the first queue entry whose call log id matches the connection's.
        /// </summary>
        private void removeCallInCallsQueue(ObservableCollection<ICallBinding> queue, CGenericConnection cgc)
        {
            try
            {
                if (queue.Count > 0)
                {
                    foreach (ICallBinding cceb in queue)
                    {
                        if (cceb.m_callLogId == cgc.m_callLogId)
                        {
                            queue.Remove(cceb);
                            // Leaving the loop right after the removal is needed, because the next
                            // step of a foreach over a changed ObservableCollection would throw.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        private bool isAlreadyInCallQueue(ObservableCollection<ICallBinding> queue, CGenericConnection cgc)
        {
            try
            {
                //check if call is already in queue
                foreach (ICallBinding cceb in queue)
                {
                    if (cceb.m_callLogId == cgc.m_callLogId)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Chooses the seven flags passed to the view's ActiveButton from the number of active
        /// entries and the state of the first one; a held double call uses its own fixed set.
        /// </summary>
        private void ActiveCallsButtons(bool isDoudleCallHold = false)
        {

            try
            {
                CLogger.Debug("CCallEventController -> ActiveCallsButtons - isDoudleCallHold : " + isDoudleCallHold);

                if (!isDoudleCallHold)
                {
                    if (ActiveCallEvent != null)
                    {
                        CLogger.Debug("CCallEventController -> ActiveCallsButtons - ActiveCallEvent.Count " + ActiveCallEvent.Count);

                        // With zero entries the first flag alone is set.
                        switch (ActiveCallEvent.Count)
                        {
                            case 0:
                                _view.ActiveButton(true, false, false, false, false, false, false);

                                CLogger.Debug("CCallEventController -> ActiveCallsButtons - case 0");
                                break;

                            // With one entry, a non-empty held list on a CTI PBX takes precedence
                            // over the entry's own state; otherwise established, alerting and any
                            // other state each give their own set.
                            case 1:
                                //cas d'une connection active et d'une en attente ou conf
                                if (HoldCallEvent != null && HoldCallEvent.Count > 0 && HoldCallEvent[0] != null && CDataUtils.UserProfile.PbxType == EPbxType.CTI)
                                {
                                    _view.ActiveButton(true, false, true, false, false, true, true);
                                }
                                else
                                {
                                    //Event13 2015 Connexion active
                                    if (ActiveCallEvent[0] != null && ActiveCallEvent[0].m_currentState == EConnectionState.CallStateEstablished)
                                    {
                                        _view.ActiveButton(false, false, false, false, false, true, true);
                                    }
                                    //cas 1 connection EventRinging
                                    else if (ActiveCallEvent[0] != null && ActiveCallEvent[0].m_currentState == EConnectionState.CallStateAlerting)
                                    {
                                        _view.ActiveButton(false, false, false, false, false, false, true);
                                    }

                                    else
                                    {
                                        _view.ActiveButton(true, false, false, false, false, false, false);
                                    }  
                                }
                           
                                CLogger.Debug("CCallEventController -> ActiveCallsButtons - case 1");
                                break;

                            // With two entries and an alerting first one, a null first user gives
                            // a different set than a present one; any other first state uses the
                            // same set as three or more entries.
                            case 2:
                                if (ActiveCallEvent[0] != null && ActiveCallEvent[0].m_currentState == EConnectionState.CallStateAlerting)
                                {
                                    if (ActiveCallEvent[0] != null && ActiveCallEvent[0].m_Users != null && ActiveCallEvent[0].m_Users[0] == null) 
                                    {
                                        _view.ActiveButton(false, false, false, false, true, true, true);
                                    }
                                    else
                                    {
                                        _view.ActiveButton(false, false, true, false, true, true, true);
                                    }
                                                                            
                                    CLogger.Debug("CCallEventController -> ActiveCallsButtons - case 2 && ActiveCallEvent[0].m_currentState == EConnectionState.delivered");
                                }
                                else
                                {
                                    _view.ActiveButton(false, true, true, true, true, true, true);
                                    CLogger.Debug("CCallEventController -> ActiveCallsButtons - case 2");
                                }
                                break;

                            default:
                                _view.ActiveButton(false, true, true, true, true, true, true);
                                break;
                        }
                    }
                    else
                    {
                        CLogger.Debug("CCallEventController -> ActiveCallsButtons - ActiveCallEvent NULL");
                        _view.ActiveButton(false, false, false, false, false, true, true);
                    }
                }
                else
                {
                    _view.ActiveButton(false, false, false, false, false, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CCallEventController - ActiveCallsButtons - ERROR : " + ex.Message);
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// For each connection of an active CCo that was alerting in the old active or incoming
        /// list, restarts its timer, so the time shown counts from when its CCo became active.
        /// Connections of CCos in other states are ignored.
        /// </summary>
        private void resetTimer(CGenericCCo[] cgccoc)
        {
            try
            {
                foreach (CGenericCCo cgcco in cgccoc)
                {
                    foreach (CGenericConnection cgc in cgcco.m_Connections)
                    {
                        if (cgcco.m_ccoState == ECCoState.active)
                        {
                            ICallBinding activeEntry = getConnectionInCollection(cgc.m_callLogId, ActiveCallEvent);
                            ICallBinding incomingEntry = getConnectionInCollection(cgc.m_callLogId, IncomingCallEvent);
                            if ((activeEntry != null && activeEntry.m_currentState == EConnectionState.CallStateAlerting) ||
                                (incomingEntry != null && incomingEntry.m_currentState == EConnectionState.CallStateAlerting))
                            {
                                CContextPO.Controllers.TimersController.ResetTimer(cgc.m_callLogId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CCallEventController - resetTimer - ERROR : " + ex.Message);
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Registers a timer for the call log id before adding the binding, and a null binding or
        /// collection adds nothing. PropertyChanged for HoldCallEvent is raised in every case,
        /// whatever the target list.
        /// </summary>
        private void AddInCallEventCollection(ICallBinding cCallEventBinding, ObservableCollection<ICallBinding> callEventCollection)
        {
            try
            {
                if (cCallEventBinding != null && callEventCollection != null)
                {
                    this.AddTimer(cCallEventBinding.m_callLogId);
                    callEventCollection.Add(cCallEventBinding);
                }

                this.OnPropertyChanged("HoldCallEvent");
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private bool isInCollection(ICallBinding cCallEventBinding, ObservableCollection<ICallBinding> callEventCollection)
        {
            //check if call is already in queue
            try
            {
                foreach (ICallBinding cceb in callEventCollection)
                {
                    if (cCallEventBinding.m_callLogId == cceb.m_callLogId)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            
            return false;
        }

        /// <summary>
        /// Returns the first entry with the given call log id, or null when none matches or the
        /// enumeration throws.
        /// </summary>
        private ICallBinding getConnectionInCollection(string m_callLogId, ObservableCollection<ICallBinding> callEventCollection)
        {
            try
            {
                foreach (ICallBinding cceb in callEventCollection)
                {
                    if (m_callLogId == cceb.m_callLogId)
                    {
                        return cceb;
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Does nothing when no timers controller exists.
        /// </summary>
        private void AddTimer(string uid)
        {
            try
            {
                if (CContextPO.Controllers.TimersController != null)
                {
                    CContextPO.Controllers.TimersController.AddTimer(uid);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// A relation is saved only when there are both a held call (in ActiveCallEvent, else the
        /// first of HoldCallEvent, as on a CTI PBX) and an established or delivered one in
        /// ActiveCallEvent; it links the held contact to the current one. Both first users must be
        /// CContact instances.
        /// </summary>
        public void SaveTransfertInRelationCalls()
        {
            try
            {
                if (CContextPO.Controllers.RelationCallsController != null)
                {
                    ICallBinding cceb = ActiveCallEvent.FirstOrDefault(u => u.m_currentState == EConnectionState.CallStateEstablished || u.m_currentState == EConnectionState.CallStateAlerting);
                    ICallBinding ccebHold = ActiveCallEvent.FirstOrDefault(u => u.m_currentState == EConnectionState.CallStateHeld) ?? HoldCallEvent.FirstOrDefault(u => u != null);
                    if (cceb != null && ccebHold != null)
                    {
                        // Both contact keys use the same fallback as upDateCallEvent: the person
                        // guid, or the public user number when the person guid or the domain guid
                        // is empty.
                        string idContact = cceb.m_Users[0].PersonGuid;
                        if (String.IsNullOrEmpty(idContact) || String.IsNullOrEmpty(cceb.m_Users[0].DomainGuid))
                        {
                            idContact = cceb.m_Users[0].m_publicUserNumber;
                        }

                        string idContactHold = ccebHold.m_Users[0].PersonGuid;
                        if (String.IsNullOrEmpty(idContactHold) || String.IsNullOrEmpty(ccebHold.m_Users[0].DomainGuid))
                        {
                            idContactHold = ccebHold.m_Users[0].m_publicUserNumber;
                        }
                        CContextPO.Controllers.RelationCallsController.SaveOrCreateRelationsCalls(idContactHold, idContact);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message.
                CLogger.Error(ex.StackTrace);
            }
        }
        #endregion

        #region ICallEventController Members

        /// <summary>
        /// Should be called before call events arrive; the view is also cast to DispatcherObject to
        /// find the thread the lists must be changed on.
        /// </summary>
        public void SetView(ICallEventView view)
        {
            _view = view;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot make it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// Returns the connection id of the first established active entry, or an empty string when
        /// there is none or an error was logged.
        /// </summary>
        public string GetEstablishedCallId()
        {
            string result = string.Empty;

            try
            {
                if (ActiveCallEvent != null && ActiveCallEvent.Count > 0)
                {
                    foreach (ICallBinding cceb in ActiveCallEvent)
                    {
                        if (cceb != null && cceb.m_currentState == EConnectionState.CallStateEstablished)
                        {
                            return cceb.m_connectionId;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            return result;
        }
    }
}
