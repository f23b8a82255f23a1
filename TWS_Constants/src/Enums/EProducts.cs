namespace TWS_Constants
{
    /// <summary>
    /// Billed product of an invoice or price line.
    /// </summary>
    public enum EProducts
    {
    }
}
