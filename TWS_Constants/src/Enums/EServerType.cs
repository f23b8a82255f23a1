namespace TWS_Constants
{
    /// <summary>
    /// Kind of collaboration server (CCollaborationServer).
    /// </summary>
    public enum EServerType
    {
    }
}
