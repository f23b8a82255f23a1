/*
 * Declares what a monitored device offers to the monitor and its plug-ins: state read through
 * properties, a few properties that can be changed, monitor lifecycle calls, and call-control,
 * agent and device-feature commands. Most commands return an EError status. Many call-control
 * commands come in pairs: one takes a call id, and one named Active, Held or Queued takes none,
 * which leaves the choice of call to the implementation.
 */
using TWS_Constants;

namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// A monitored device (phone, queue, group…) as the monitor drives it. CGenericDevice is the
    /// base class a PBX plug-in derives its devices from.
    /// </summary>
    public interface IGenericDevice
    {
        #region Properties

        string m_Device { get; }
        EPbxType m_pbxType { get; }
        EProtocol m_ProtocolType { get; }
        bool m_VMTWSFIRST { get; }
        int m_vmNumberOfMessage { get; }
        CGenericApplication m_genericApplication { get; }
        string m_DeviceGuid { get; }
        /// <summary>Id of the provider (PBX link) of the device.</summary>
        string m_cpNumber { get; }
        EDeviceAction m_currentAction { get; }
        DorsaLix.CForwardInfo m_ForwardInfo { get; }
        int m_agentState { get; }
        /// <summary>
        /// Clients are stored as app|ip|port keys by CWebSupervisorClientList, whose Delete removes
        /// one such key and ignores a key that is not present.
        /// </summary>
        CWebSupervisorClientList m_WebClients { get; }

        /// <summary>
        /// From here on are the only properties with a set accessor, so the device type, last
        /// error, user id, last called number and the supervisor and queue ids can be changed after
        /// the device is built.
        /// </summary>
        EServiceDeviceType m_DeviceType { get; set; }
        EServerError m_LastError { get; set; }
        string m_UserGuid { get; set; }
        string m_lastCalledNumber { get; set; }
        string supervisorGuid { get; set; }
        string queueGuid { get; set; }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Both start methods take the same bAutoReset flag; IGenericMonitor declares its own
        /// StartMonitor and StartMonitorOnly, which take the device instead.
        /// </summary>
        void StartMonitor(bool bAutoReset);
        void StartMonitorOnly(bool bAutoReset);
        void StopMonitor();
        void ResetMonitor();
        void ResetConnections();
        void getMyProperties();
        void WebClientSendServerErrorEvent(EServerError serverError);

        #endregion

        #region Call control

        EError SetNextActionCall(string szCall, string szAction);
        EError SetNextActionCallActive(string szAction);
        string GetNextActionCall(string szCall);
        string GetNextActionCallActive();
        EError AlternateCall(string szActiveCall, string szHeldCall);
        EError AlternateCallActive();
        EError RejectOfferingCall(string szCall);
        EError AcceptOfferingCall(string szCall);
        EError AcceptOfferingCallWithForwardInfo(string szCall, string szForwardNumber, int delay);
        EError AnswerCall(string szCall);
        EError AnswerCallQueued();
        EError AutoAnswerCallFrom(string szFrom);
        EError ClearConnectionActive();
        EError ClearConnection(string szCall);
        EError ConferenceClearConnection(string szCall, string szOtherDevice);
        EError ConferenceCall(string szActiveCall, string szHeldCall);
        EError ConferenceCallActive();
        EError ConsultationCall(string szCall, string szTo);
        EError ConsultationCallActive(string szTo);
        EError DivertCall(string szCall, string szTo);
        EError DivertCallFromQueue(string szCall, string szTo);
        EError DivertCallActive(string szTo);
        EError DivertCallQueued(string szTo);
        EError IntrudeConnectionActive();
        EError IntrudeConnection(string szCall);
        EError HoldCall(string szCall);
        EError HoldCallActive();
        EError MakeCallTovmNumber();
        EError MakeCall(string szTo);
        EError OpenMakeCall(string szTo);
        EError InterceptCall(string szTo);
        EError ReconnectCall(string szCall);
        EError ReconnectCallActive();
        EError RetrieveCall(string szCall);
        EError RetrieveCallHeld();
        EError SingleStepTransfer(string szCall, string szTo);
        EError SingleStepTransferActive(string szTo);
        EError TransferCall(string szCall, string szHeldCall);
        EError TransferCallActive();
        EError ParkCall(string szCall, string szTo);
        EError ParkCallActive(string szTo);
        EError SendFacility(string prefix, string szArg);
        EError ActionSendDTMFCallActive(string szDTMF);
        EError CallbackConnection(string szCall);
        EError CallbackConnectionActive();

        #endregion

        #region Agents

        EError SetAgentState(string agentID, int state);
        EError AgentLogin(string agentDevice, string agentID, string agentGroup, string password);
        EError AgentLogout(string agentID, string password);
        EError QueryAgentState();

        #endregion

        #region Device features

        /// <summary>
        /// Id is passed by ref, so the implementation can write a value back into the caller's
        /// variable; the meaning of the short feature and forward-type codes is left to the
        /// implementation.
        /// </summary>
        EError QueryDevice(short intFeature, ref long Id);
        EError SetForward(short intFeature, short intForwardType, string szForwardNum, ref long Id);
        /// <summary>
        /// Returns a CForwardInfo instead of an EError, and takes the forwards to remove and the
        /// forwards to set as two separate arguments.
        /// </summary>
        DorsaLix.CForwardInfo SetAllForwards(DorsaLix.CForwardInfo fwdToDelete, DorsaLix.CForwardInfo fwdToSet);
        EError SetMessageLight(bool bState);
        EError ForwardUpdate();
        EError SnapshotDevice();
        string getMyVoiceMail();
        void WebClientSendUdpMessage(string szSender, string szMessage, string App);
        /// <summary>
        /// Device sets are listed as an array, and one is made active by id or by name.
        /// </summary>
        CGenericDeviceSet[] getMyDeviceSetList();
        EError setMyActiveDeviceSet(string szId);
        EError setMyActiveDeviceSetByName(string szName);

        #endregion
    }
}
