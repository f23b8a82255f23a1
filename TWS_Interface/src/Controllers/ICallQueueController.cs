using System.Collections.ObjectModel;
using System.Media;
using TWS_Interface.Views;
using TWS_Models;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// Calls waiting in each phone queue, their timers and the alert sound.
    /// </summary>
    public interface ICallQueueController
    {
        SoundPlayer Player { get; }

        ObservableCollection<ICallBinding> GetQueueCollection(string queueNumber);
        void SetView(ICallQueueView view);
        void StopCallQueueEvent();
        void StopCallsQueuesSupervision();
        void StartCallsQueuesSupervision();
    }
}
