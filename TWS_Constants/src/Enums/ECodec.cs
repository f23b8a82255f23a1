namespace TWS_Constants
{
    /// <summary>
    /// Audio codec (CSipConfiguration, CBotsGroup).
    /// </summary>
    public enum ECodec
    {
    }
}
