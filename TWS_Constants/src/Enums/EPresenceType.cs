namespace TWS_Constants
{
    /// <summary>
    /// Source of a presence entry (CPresenceInfo.Type, stored as a number: CQueriesContacts.SetAllContactsOffline
    /// matches the TWS user presence by its number 2).
    /// </summary>
    public enum EPresenceType
    {
        Calendar = 1,
        User = 2
    }
}
