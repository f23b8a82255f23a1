namespace TWS_Constants
{
    /// <summary>
    /// What a monitored device serves (IGenericDevice.m_DeviceType).
    /// </summary>
    public enum EServiceDeviceType
    {
        EST_NONE,
        EST_USER,
        EST_GROUP,
        EST_QUEUE,
        EST_HELPDESK,
        EST_LCS,
        EST_PHONEINCALLBACK,
        EST_SOFTPHONE
    }
}
