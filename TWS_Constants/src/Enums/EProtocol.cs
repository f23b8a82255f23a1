namespace TWS_Constants
{
    /// <summary>
    /// Protocol of a device or PBX link (CGenericDeviceSet.protocolType, CGenericProvider.m_ProtocolType).
    /// </summary>
    public enum EProtocol
    {
        NONE,
        SIP
    }
}
