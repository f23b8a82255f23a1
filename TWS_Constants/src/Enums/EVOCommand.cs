namespace TWS_Constants
{
    /// <summary>
    /// Voice order command (CGenericRTPEvent.voCommand); the VTI voice order carries it as a number.
    /// </summary>
    public enum EVOCommand
    {
        start,
        stop
    }
}
