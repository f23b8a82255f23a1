namespace TWS_Constants
{
    /// <summary>
    /// Kind of stored data that changed, as the update controller announces it to its subscribers
    /// (stored by name in CUpdate.What).
    /// </summary>
    public enum EUpdateWhat
    {
        Directory,
        DirectoryContact,
        Domain,
        DomainDeleted,
        Company,
        CompanyDeleted,
        CloudCompany,
        CloudCompanyDeleted
    }
}
