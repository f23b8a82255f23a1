using System;
using DorsaLix;
using TWS_Constants;
using TWS_Interface.Controllers;
using TWS_Logger;
using TWS_Models;
using TWS_Models.WebManager;

namespace TWS_Controllers
{
    /// <summary>
    /// Online / offline status of the operator, set through the user web service.
    /// </summary>
    public class CStatusController : IStatusController
    {
        public CStatusController()
        {
        }

        #region IStatusController

        /// <summary>
        /// Puts the operator online. isForwarded true also removes the forward set when going
        /// offline. Once the server agrees, CDataUtils.CurrentTwsPresence says ONLINE.
        /// </summary>
        public void SetOnlineStatusTws(bool isForwarded)
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.User.Client.TWS_SetOnlineStatusTws(CDataUtils.Token, isForwarded);
                CLogger.Info("SetOnlineStatusTws(" + isForwarded + ") : " + err.ToString());
                if (err == CEnum.EError.ok)
                {
                    CDataUtils.CurrentTwsPresence = new CPresenceInfo() { Type = EPresenceType.User, StatusBusy = "ONLINE" };
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Puts the operator offline; calls are forwarded to forwardNumber when it is not empty.
        /// Once the server agrees, CDataUtils.CurrentTwsPresence says OFFLINE (no queue toasts).
        /// </summary>
        public void SetOfflineStatusTws(string forwardNumber)
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.User.Client.TWS_SetOfflineStatusTws(CDataUtils.Token, forwardNumber);
                CLogger.Info("SetOfflineStatusTws(" + forwardNumber + ") : " + err.ToString());
                if (err == CEnum.EError.ok)
                {
                    CDataUtils.CurrentTwsPresence = new CPresenceInfo() { Type = EPresenceType.User, StatusBusy = "OFFLINE" };
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion
    }
}
