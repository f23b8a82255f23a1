namespace TWS_Constants
{
    /// <summary>
    /// State of one party's connection in a call (CGenericConnection.m_currentState). Setting
    /// CallStateAlerting, CallStateEstablished or ConnectionCleared stamps the call times.
    /// </summary>
    public enum EConnectionState
    {
        CallStateNone,
        CallStateInitiated,
        CallStateDialling,
        CallStateRouting,
        CallStateAlerting,
        CallStateEstablished,
        CallStateHeld,
        CallStateConference,
        CallStateInvalid,
        ConnectionCleared,
        // Supervision states of a device (CGenericConnectionSupervision): a session held on the
        // terminal or a GSM call.
        TERMINAL_MODE,
        GSM_CALL,
        // A call waiting in a queue (shown in the queue lists, not as an active call).
        CallStateQueued
    }
}
