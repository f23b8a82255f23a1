namespace TWS_Constants
{
    /// <summary>
    /// Codec of an RTP stream (CGenericRTPEvent.distantcodecType).
    /// </summary>
    public enum ERTCPCodecType
    {
        G723,
        G7221_32,
        PCMU
    }
}
