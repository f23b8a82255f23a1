namespace TWS_Constants
{
    /// <summary>
    /// Video codec (CSipConfiguration).
    /// </summary>
    public enum EVideoCodec
    {
    }
}
