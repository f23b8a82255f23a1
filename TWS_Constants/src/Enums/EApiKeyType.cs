namespace TWS_Constants
{
    /// <summary>
    /// Type of an API key (CApiKey).
    /// </summary>
    public enum EApiKeyType
    {
    }
}
