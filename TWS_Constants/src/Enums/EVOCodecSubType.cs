namespace TWS_Constants
{
    /// <summary>
    /// Codec sub-type number of a VTI voice order (CGenericRTPEvent.setFromVTIVoiceOrder).
    /// </summary>
    public enum EVOCodecSubType
    {
        Low,
        High
    }
}
