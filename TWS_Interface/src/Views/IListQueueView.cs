using System.Collections.Generic;
using TWS_Models.PhoneQueues;

namespace TWS_Interface.Views
{
    /// <summary>
    /// List of the user's call queues.
    /// </summary>
    public interface IListQueueView
    {
        void DisplayCallQueueList(List<CPhoneQueueExt> queueCollection);
    }
}
