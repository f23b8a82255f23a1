namespace TWS_Constants
{
    /// <summary>
    /// State of a PBX link (CGenericProvider.m_Status).
    /// </summary>
    public enum EProviderStatus
    {
        DOWN,
        RESTARTING,
        UP,
        STOP
    }
}
