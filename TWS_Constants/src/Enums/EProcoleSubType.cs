namespace TWS_Constants
{
    /// <summary>
    /// Sub-type of a provider's protocol (CGenericProvider.m_ProtocolSubType), set by a PBX plug-in.
    /// </summary>
    public enum EProcoleSubType
    {

    }
}
