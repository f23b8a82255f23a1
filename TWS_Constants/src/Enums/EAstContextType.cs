namespace TWS_Constants
{
    /// <summary>
    /// Kind of an Asterisk context (CAstContext).
    /// </summary>
    public enum EAstContextType
    {
    }
}
