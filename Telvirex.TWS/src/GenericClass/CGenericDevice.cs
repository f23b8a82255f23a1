/*
 * Holds the state of one monitored PBX device and pushes its calls to clients as CGenericEvent
 * messages through m_genericApplication.m_genericEventProvider. A plug-in implements StartMonitor
 * and StopMonitor, and ResetMonitor chains them around ResetConnections. genericCCos holds the
 * device's current calls and is the source that sendGenericQueueEvent turns into queue events.
 * Both event senders log and swallow their exceptions, so a failed notification never reaches the
 * caller.
 */
using System;
using System.Collections.Generic;
using TWS_Constants;
using Telvirex.TWS.Server;

namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// Base class of a monitored device. It keeps the device state the monitor reads and sends the
    /// device's calls to its clients through the application's event provider. Talking to the PBX
    /// is the plug-in's work: it derives from this class, starts and stops the monitoring and
    /// overrides the requests its PBX offers; a request it does not override answers
    /// ER_REQUEST_CANT_BE_DONE.
    /// </summary>
    public abstract class CGenericDevice : IGenericDevice
    {
        #region Properties

        public string m_Device { get; set; }
        public EPbxType m_pbxType { get; set; }
        public EProtocol m_ProtocolType { get; set; }
        public bool m_VMTWSFIRST { get; set; }
        public int m_vmNumberOfMessage { get; set; }
        /// <summary>
        /// Supplies the event provider used by every send method; while it or its provider is null,
        /// the sends are skipped.
        /// </summary>
        public CGenericApplication m_genericApplication { get; set; }
        public string m_DeviceGuid { get; set; }
        public string m_cpNumber { get; set; }
        public EDeviceAction m_currentAction { get; set; }
        public DorsaLix.CForwardInfo m_ForwardInfo { get; set; }
        public int m_agentState { get; set; }
        /// <summary>
        /// Initialised here so a new device never starts with a null client list, though the setter
        /// can still replace it with null.
        /// </summary>
        public CWebSupervisorClientList m_WebClients { get; set; } = new CWebSupervisorClientList();
        public EServiceDeviceType m_DeviceType { get; set; }
        public EServerError m_LastError { get; set; }
        public string m_UserGuid { get; set; }
        public string m_lastCalledNumber { get; set; }
        public string supervisorGuid { get; set; }
        /// <summary>
        /// Used as objectGuid in queue events by sendGenericQueueEvent; while unset, those events
        /// carry a null object.
        /// </summary>
        public string queueGuid { get; set; }

        /// <summary>False when the device's user is disabled: the device is then not started.</summary>
        public bool m_UserEnabled { get; set; } = true;
        /// <summary>The PBX link of the device.</summary>
        public CGenericProvider m_provider { get; set; }
        /// <summary>The calls of the device now.</summary>
        public CGenericCCo[] genericCCos { get; set; } = new CGenericCCo[0];
        public bool m_autoAnswserPickupCall { get; set; }
        public bool m_autoClearedOnDisconnect { get; set; }
        public bool m_WatchDogCall { get; set; }
        public string[] m_intercomGroups { get; set; }

        #endregion

        #region Lifecycle

        /// <summary>
        /// ResetMonitor calls this with bAutoReset true.
        /// </summary>
        public abstract void StartMonitor(bool bAutoReset);

        public abstract void StopMonitor();

        /// <summary>
        /// In the base this does exactly what StartMonitor does, with the same argument.
        /// </summary>
        public virtual void StartMonitorOnly(bool bAutoReset)
        {
            StartMonitor(bAutoReset);
        }

        public virtual void ResetMonitor()
        {
            // The monitor is stopped before the calls are cleared, and restarted only after that.
            // If StopMonitor throws, the exception propagates, and both the calls and the restart
            // are skipped.
            StopMonitor();
            ResetConnections();
            StartMonitor(true);
        }

        /// <summary>Forgets the device's calls.</summary>
        public virtual void ResetConnections()
        {
            // Replaces the array instead of emptying it, so a caller still holding the old array
            // keeps its contents. An empty array, not null, keeps the loop in
            // sendGenericQueueEvent valid.
            genericCCos = new CGenericCCo[0];
        }

        /// <summary>Reloads the device settings (nothing to reload in the base).</summary>
        public virtual void getMyProperties() { }

        /// <summary>Tells the device's web clients of a server error (a plug-in with web clients sends it).</summary>
        public virtual void WebClientSendServerErrorEvent(EServerError serverError) { }

        #endregion

        #region Events to the clients

        /// <summary>Sends the device's calls to its user's clients.</summary>
        public virtual void sendGenericEvent(CGenericCCo[] ccos)
        {
            try
            {
                // With no application or no provider, the event is dropped without a log entry.
                if (m_genericApplication != null && m_genericApplication.m_genericEventProvider != null)
                {
                    // Only the call payload, the user and the device are set. EventType keeps its
                    // default value.
                    CGenericEvent genericEvent = new CGenericEvent();
                    genericEvent.genericCallEvent = ccos;
                    genericEvent.userGuid = m_UserGuid;
                    genericEvent.objectGuid = m_DeviceGuid;
                    m_genericApplication.m_genericEventProvider.sendGenericEvent(genericEvent);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or sending the event is logged here and not rethrown.
                TWS_Logger.CLogger.Error(ex);
            }
        }

        /// <summary>Sends the calls found when the monitoring (re)starts.</summary>
        public virtual void sendGenericEventWhenStarting(CGenericCCo[] ccos)
        {
            // The base sends the starting calls exactly like any other update.
            sendGenericEvent(ccos);
        }

        /// <summary>Sends the calls waiting on this queue device to the queue's clients.</summary>
        public virtual void sendGenericQueueEvent()
        {
            // Addresses the device's own user; the other overload lets the same queue content go
            // to a different user.
            sendGenericQueueEvent(m_UserGuid);
        }

        /// <summary>Sends the calls waiting on this queue device to one user.</summary>
        public virtual void sendGenericQueueEvent(string userGuid)
        {
            try
            {
                if (m_genericApplication != null && m_genericApplication.m_genericEventProvider != null)
                {
                    List<CGenericQueuedCCo> queued = new List<CGenericQueuedCCo>();
                    // Takes genericCCos as it is at this moment. A call with no active connection
                    // is left out, so three calls, one of which has none, give a two-element
                    // array.
                    foreach (CGenericCCo cco in genericCCos)
                    {
                        CGenericConnection connection = CGenericCCo.GetActiveConnection(cco);
                        if (connection != null)
                        {
                            CGenericQueuedCCo queuedCCo = new CGenericQueuedCCo();
                            // Carries only the call's id, state and type, plus its active
                            // connection wrapped as a queue connection.
                            queuedCCo.m_ccoId = cco.m_ccoId;
                            queuedCCo.m_ccoState = cco.m_ccoState;
                            queuedCCo.m_ccoType = cco.m_ccoType;
                            queuedCCo.m_QueueConnections = new CGenericQueueConnection(ref connection);
                            queued.Add(queuedCCo);
                        }
                    }
                    CGenericEvent genericEvent = new CGenericEvent();
                    // An empty array is still sent when no call qualifies, so an event goes out
                    // even when nothing waits.
                    genericEvent.genericCallQueueEvent = queued.ToArray();
                    genericEvent.userGuid = userGuid;
                    // The object is queueGuid here, not m_DeviceGuid as in sendGenericEvent.
                    genericEvent.objectGuid = queueGuid;
                    m_genericApplication.m_genericEventProvider.sendGenericEvent(genericEvent);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, as in sendGenericEvent.
                TWS_Logger.CLogger.Error(ex);
            }
        }

        #endregion

        #region Virtual SIP and watchdog (PBX plug-ins that offer them override these)

        /// <summary>
        /// Empty defaults: on a device whose plug-in does not override them, these calls do nothing
        /// and report nothing.
        /// </summary>
        public virtual void SetVirtualSipRegister() { }
        public virtual void UnsetVirtualSipRegister() { }
        public virtual void UnRegisterVirtualSip() { }
        public virtual void PrepareVirtualSipDevice(CGenericDevice device) { }
        public virtual void createFakeCall(string callingDevice) { }
        public virtual void WatchDogCall() { }

        #endregion

        #region Call control

        /// <summary>Answer of a request the device's PBX does not offer.</summary>
        protected EError NotOffered()
        {
            // Every unsupported request in the base returns this single code, so a caller can tell
            // "not offered" apart from a PBX failure only by this value.
            return EError.ER_REQUEST_CANT_BE_DONE;
        }

        public virtual EError SetNextActionCall(string szCall, string szAction) { return NotOffered(); }
        public virtual EError SetNextActionCallActive(string szAction) { return NotOffered(); }
        /// <summary>
        /// Queries that return text give null in the base instead of an error code, so callers must
        /// check for null.
        /// </summary>
        public virtual string GetNextActionCall(string szCall) { return null; }
        public virtual string GetNextActionCallActive() { return null; }
        public virtual EError AlternateCall(string szActiveCall, string szHeldCall) { return NotOffered(); }
        public virtual EError AlternateCallActive() { return NotOffered(); }
        public virtual EError RejectOfferingCall(string szCall) { return NotOffered(); }
        public virtual EError AcceptOfferingCall(string szCall) { return NotOffered(); }
        public virtual EError AcceptOfferingCallWithForwardInfo(string szCall, string szForwardNumber, int delay) { return NotOffered(); }
        public virtual EError AnswerCall(string szCall) { return NotOffered(); }
        public virtual EError AnswerCallQueued() { return NotOffered(); }
        public virtual EError AutoAnswerCallFrom(string szFrom) { return NotOffered(); }
        public virtual EError ClearConnectionActive() { return NotOffered(); }
        public virtual EError ClearConnection(string szCall) { return NotOffered(); }
        public virtual EError ConferenceClearConnection(string szCall, string szOtherDevice) { return NotOffered(); }
        public virtual EError ConferenceCall(string szActiveCall, string szHeldCall) { return NotOffered(); }
        public virtual EError ConferenceCallActive() { return NotOffered(); }
        public virtual EError ConsultationCall(string szCall, string szTo) { return NotOffered(); }
        public virtual EError ConsultationCallActive(string szTo) { return NotOffered(); }
        public virtual EError DivertCall(string szCall, string szTo) { return NotOffered(); }
        public virtual EError DivertCallFromQueue(string szCall, string szTo) { return NotOffered(); }
        public virtual EError DivertCallActive(string szTo) { return NotOffered(); }
        public virtual EError DivertCallQueued(string szTo) { return NotOffered(); }
        public virtual EError IntrudeConnectionActive() { return NotOffered(); }
        public virtual EError IntrudeConnection(string szCall) { return NotOffered(); }
        public virtual EError HoldCall(string szCall) { return NotOffered(); }
        public virtual EError HoldCallActive() { return NotOffered(); }
        public virtual EError MakeCallTovmNumber() { return NotOffered(); }
        public virtual EError MakeCall(string szTo) { return NotOffered(); }
        public virtual EError OpenMakeCall(string szTo) { return NotOffered(); }
        public virtual EError InterceptCall(string szTo) { return NotOffered(); }
        public virtual EError ReconnectCall(string szCall) { return NotOffered(); }
        public virtual EError ReconnectCallActive() { return NotOffered(); }
        public virtual EError RetrieveCall(string szCall) { return NotOffered(); }
        public virtual EError RetrieveCallHeld() { return NotOffered(); }
        public virtual EError SingleStepTransfer(string szCall, string szTo) { return NotOffered(); }
        public virtual EError SingleStepTransferActive(string szTo) { return NotOffered(); }
        public virtual EError TransferCall(string szCall, string szHeldCall) { return NotOffered(); }
        public virtual EError TransferCallActive() { return NotOffered(); }
        public virtual EError ParkCall(string szCall, string szTo) { return NotOffered(); }
        public virtual EError ParkCallActive(string szTo) { return NotOffered(); }
        public virtual EError SendFacility(string prefix, string szArg) { return NotOffered(); }
        public virtual EError ActionSendDTMFCallActive(string szDTMF) { return NotOffered(); }
        public virtual EError CallbackConnection(string szCall) { return NotOffered(); }
        public virtual EError CallbackConnectionActive() { return NotOffered(); }

        #endregion

        #region Agents

        /// <summary>
        /// Agent requests fail in the base in the same way as call control.
        /// </summary>
        public virtual EError SetAgentState(string agentID, int state) { return NotOffered(); }
        public virtual EError AgentLogin(string agentDevice, string agentID, string agentGroup, string password) { return NotOffered(); }
        public virtual EError AgentLogout(string agentID, string password) { return NotOffered(); }
        public virtual EError QueryAgentState() { return NotOffered(); }

        #endregion

        #region Device features

        /// <summary>
        /// Id is passed by ref so an override can hand an identifier back; the base returns without
        /// touching it.
        /// </summary>
        public virtual EError QueryDevice(short intFeature, ref long Id) { return NotOffered(); }
        public virtual EError SetForward(short intFeature, short intForwardType, string szForwardNum, ref long Id) { return NotOffered(); }
        /// <summary>
        /// Returns null in the base, like the other requests here that return objects.
        /// </summary>
        public virtual DorsaLix.CForwardInfo SetAllForwards(DorsaLix.CForwardInfo fwdToDelete, DorsaLix.CForwardInfo fwdToSet) { return null; }
        public virtual EError SetMessageLight(bool bState) { return NotOffered(); }
        public virtual EError ForwardUpdate() { return NotOffered(); }
        public virtual EError SnapshotDevice() { return NotOffered(); }
        /// <summary>
        /// Null in the base, so callers must handle a device with no voicemail value.
        /// </summary>
        public virtual string getMyVoiceMail() { return null; }
        /// <summary>
        /// Does nothing in the base and, unlike the requests above, reports no error.
        /// </summary>
        public virtual void WebClientSendUdpMessage(string szSender, string szMessage, string App) { }
        /// <summary>
        /// Returns null in the base, not an empty array.
        /// </summary>
        public virtual CGenericDeviceSet[] getMyDeviceSetList() { return null; }
        public virtual EError setMyActiveDeviceSet(string szId) { return NotOffered(); }
        public virtual EError setMyActiveDeviceSetByName(string szName) { return NotOffered(); }

        #endregion
    }
}
