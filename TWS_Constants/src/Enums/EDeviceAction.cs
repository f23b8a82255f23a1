namespace TWS_Constants
{
    /// <summary>
    /// Action a device is in the middle of (IGenericDevice.m_currentAction); EDA_NONE when none.
    /// </summary>
    public enum EDeviceAction
    {
        EDA_NONE,
        EDA_AVAYA_LOGON,
        EDA_AVAYA_LOGOUT
    }
}
