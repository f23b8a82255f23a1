using System.Collections.Generic;
using TWS_Interface.Views;
using TWS_Models.PhoneQueues;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// The user's phone queues with their display flag and position.
    /// </summary>
    public interface IListQueueController
    {
        List<CPhoneQueueExt> CPhoneQueues { get; set; }

        void setView(IListQueueView view);
        void GetCallQueueCollection();
    }
}
