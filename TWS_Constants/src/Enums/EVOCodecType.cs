namespace TWS_Constants
{
    /// <summary>
    /// Codec number of a VTI voice order (CGenericRTPEvent.setFromVTIVoiceOrder).
    /// </summary>
    public enum EVOCodecType
    {
        LPC10,
        G7221_24,
        L8_LAW
    }
}
