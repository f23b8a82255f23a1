using DorsaLix;
using TWS_Interfaces;
using TWS_Logger;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Notifications: stored in the database, where their owners' clients read them.
    /// </summary>
    public class CNotificationsController : INotificationsController
    {
        //fonctions publiques
        //--------------------------------------------------------
        public void SendNotification(CNotification notification, bool save)
        {
            if (save)
            {
                CContext.Database.Save(notification);
            }
            CLogger.Debug("Notification {0} sent to {1}", notification.NotifGuid, notification.OwnerGuid);
        }
    }
}
