namespace TWS_Constants
{
    /// <summary>
    /// Kind of a CGenericEvent (its EventType element). AUDIT is the keep-alive of
    /// CDelimiter.AUDITBUFFER. EtNONE is the type of an event built without one (a call, queue,
    /// supervision or message payload is told by its field).
    /// </summary>
    public enum EEventType
    {
        EtNONE,
        AUDIT,
        EtNUMBER_MESSAGE_CHANGE
    }
}
