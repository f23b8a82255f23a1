namespace TWS_Constants
{
    /// <summary>
    /// Why a connection is in its state (CGenericConnection.m_currentReason).
    /// </summary>
    public enum EStateReason
    {
        StateReasonNone,
        StateReasonMaskCalled,
        StateReasonMaskOverflowed,
        StateReasonMaskReplaced,
        // The call is an intrusion on a busy party.
        intrude
    }
}
