namespace TWS_Constants
{
    /// <summary>
    /// Codec sub-type of an RTP stream (CGenericRTPEvent.distantcodecSubType).
    /// </summary>
    public enum ERTCPCodecSubType
    {
        Unknown,
        Low,
        High
    }
}
