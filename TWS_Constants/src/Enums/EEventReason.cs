namespace TWS_Constants
{
    /// <summary>
    /// Why a call event was raised (CGenericConnection.m_eventReason).
    /// </summary>
    public enum EEventReason
    {
        EventReasonNone,
        EER_Intrude
    }
}
