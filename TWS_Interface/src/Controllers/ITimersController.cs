using System;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// One timer per call log id. TimersEvent is raised each second with the
    /// Dictionary&lt;string, CTimer&gt; of running timers as sender.
    /// </summary>
    public interface ITimersController
    {
        event EventHandler TimersEvent;

        void AddTimer(string callLogId);
        void ResetTimer(string callLogId);
        void DeleteTimer(string callLogId);
    }
}
