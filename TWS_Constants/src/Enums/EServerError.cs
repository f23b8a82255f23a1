namespace TWS_Constants
{
    /// <summary>
    /// Service state of a device as told to its clients (IGenericDevice.m_LastError). A device starts with its services down.
    /// </summary>
    public enum EServerError
    {
        SE_ServicesDown,
        MESE_LineError,
        ChannelError,
        MESE_Service_Down,
        MESE_Service_Stop
    }
}
