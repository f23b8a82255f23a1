namespace TWS_Constants
{
    /// <summary>
    /// State of a CGenericMonitor (m_Status).
    /// </summary>
    public enum EServerStatus
    {
        ESS_STARTING,
        ESS_RUNNING,
        ESS_STOPPING,
        ESS_STOPPED
    }
}
