using DorsaLix;

namespace TWS_Interfaces
{
    /// <summary>
    /// Hands notifications to their owners.
    /// </summary>
    public interface INotificationsController
    {
        #region <notifications...>
        /// <summary>
        /// Sends the notification; with save it is stored first.
        /// </summary>
        void SendNotification(CNotification notification, bool save);
        #endregion
    }
}
