namespace TWS_Constants
{
    /// <summary>
    /// State of a whole call (CGenericCCo.m_ccoState, CGenericQueuedCCo.m_ccoState).
    /// </summary>
    public enum ECCoState
    {
        idle,
        offered,
        active,
        held
    }
}
