namespace TWS_Constants
{
    /// <summary>
    /// DTMF method (CSipConfiguration).
    /// </summary>
    public enum EDtmfMethod
    {
    }
}
