namespace TWS_Constants
{
    /// <summary>
    /// Kind of a directory phone (CGenericConnectionSupervision.m_deviceType).
    /// </summary>
    public enum EDirectoryPhoneType
    {
        None
    }
}
