namespace TWS_Constants
{
    /// <summary>
    /// Media of a connection (CGenericConnection.m_mediaType).
    /// </summary>
    public enum EMediaType
    {
        MediaTypeNone
    }
}
