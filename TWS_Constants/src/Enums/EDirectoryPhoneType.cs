namespace TWS_Constants
{
    /// <summary>
    /// Kind of a directory phone (CGenericConnectionSupervision.m_deviceType).
    /// </summary>
    public enum EDirectoryPhoneType
    {
        None,
        // Kinds of a contact's default phone (SOLRIREN CDefaultPhoneImageConverter, CPhoneItem).
        Assistant,
        Mobile,
        Home,
        Standard
    }
}
