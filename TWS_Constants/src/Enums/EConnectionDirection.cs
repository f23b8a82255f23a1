namespace TWS_Constants
{
    /// <summary>
    /// Direction of a connection (CGenericConnection.m_connectionDirection). The number is stored as
    /// CCall.IncomingCall and the call history's InOut: 0 is incoming, the value the missed-call
    /// notification and the no-answer mail look for.
    /// </summary>
    public enum EConnectionDirection
    {
        ConnectionDirectionIncoming = 0,
        ConnectionDirectionOutgoing = 1
    }
}
