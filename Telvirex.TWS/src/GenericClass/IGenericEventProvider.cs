using System;

namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// Receives what an event provider gets: the text "Connected" when its connection opens, then
    /// each CGenericEvent.
    /// </summary>
    public delegate void OnEventDelegate(object eventMessage);

    /// <summary>
    /// Pushes CGenericEvent messages to the clients (implemented by CGenericEventProvider).
    /// </summary>
    public interface IGenericEventProvider
    {
        void sendGenericEvent(CGenericEvent genericEvent, Boolean waitEventsSync = false);
    }
}
