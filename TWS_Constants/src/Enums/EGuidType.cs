namespace TWS_Constants
{
    /// <summary>
    /// What a guid names (CAuthorization, mini data).
    /// </summary>
    public enum EGuidType
    {
        EGT_GROUP,
        EGT_VALUE_SOUNDBOARD
    }
}
