namespace TWS_Constants
{
    /// <summary>
    /// Media transport (CSipConfiguration).
    /// </summary>
    public enum EMediaTransport
    {
    }
}
