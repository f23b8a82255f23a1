namespace TWS_Constants
{
    /// <summary>
    /// State of a cloud company (CCompanyInfos.State).
    /// </summary>
    public enum ECloudState
    {
    }
}
