namespace TWS_Constants
{
    /// <summary>
    /// Kind of a call (CGenericCCo.m_ccoType, CGenericQueuedCCo.m_ccoType).
    /// </summary>
    public enum ECCoType
    {
        ECT_INCOMING_CALL,
        doubleCall
    }
}
