namespace TWS_Constants
{
    /// <summary>
    /// Kind of a contact detail (CContactInfo.Type).
    /// </summary>
    public enum EContactInfoType
    {
        Phone,
        ContactInfoPhoneWork,
        GSM,
        CUSTOM,
        OTHER
    }
}
