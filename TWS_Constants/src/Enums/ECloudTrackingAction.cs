namespace TWS_Constants
{
    /// <summary>
    /// Kind of e-mail sent for a cloud container (CCloudContainerTracking).
    /// </summary>
    public enum ECloudTrackingAction
    {
    }
}
