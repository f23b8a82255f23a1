namespace TWS_Constants
{
    /// <summary>
    /// SIP transport (CSipConfiguration).
    /// </summary>
    public enum ESipTransport
    {
    }
}
