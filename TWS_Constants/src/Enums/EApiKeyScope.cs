namespace TWS_Constants
{
    /// <summary>
    /// Scope of an API key (CApiKey).
    /// </summary>
    public enum EApiKeyScope
    {
        Admin,
        SuperAdmin
    }
}
