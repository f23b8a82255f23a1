namespace TWS_Constants
{
    /// <summary>
    /// Product variant, read from the "variant" element of version.xml (see CPathManager.GetVariant).
    /// </summary>
    public enum ETwsVariant
    {
        TWS,
        TWP
    }
}
