using System;
using Telvirex.TWS.GenericClass;
using TWS_Interface.Views;
using TWS_Models.Contact;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// Events pushed by the TWS server on its event socket. Each event's sender is its payload:
    /// CallEvent a CGenericCCo[], CallQueueEvent a CGenericQueuedCCo[], CallSupervisionEvent a
    /// CGenericConnectionSupervision, RuleEvent a CGenericRuleEvent.
    /// </summary>
    public interface IEventsController
    {
        event EventHandler CallEvent;
        event EventHandler CallQueueEvent;
        event EventHandler CallSupervisionEvent;
        event EventHandler RuleEvent;

        void SetView(IAuthenticationView view);
        void CreateSocketEvent(string serverName);
        CGenericConnectionSupervision GetConnectionSupervisionByContactExt(CContactExt contact);
        SRuleState GetRulesByuserGuid(string userGuid);
    }
}
