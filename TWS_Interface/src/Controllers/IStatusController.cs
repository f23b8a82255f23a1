namespace TWS_Interface.Controllers
{
    /// <summary>
    /// Online / offline status of the operator.
    /// </summary>
    public interface IStatusController
    {
        void SetOnlineStatusTws(bool isForwarded);
        void SetOfflineStatusTws(string forwardNumber);
    }
}
