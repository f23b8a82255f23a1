/*
 * Contract for creating the client controllers. Callers get interfaces only, so they depend on
 * these contracts and not on any implementation.
 */
using TWS_Interface.Controllers;

namespace TWS_Interface
{
    /// <summary>
    /// Builds the client controllers that TWS_ContextPO.CControllers hands out.
    /// </summary>
    public interface IFactory
    {
        IEventsController BuildEventsController();
        ISearchController BuildSearchController();
        IAuthenticationController BuildAuthenticationController();
        ICTIController BuildCTIController();
        ICallEventController BuildCallEventController();
        ITimersController BuildTimersController();
        IListQueueController BuildListQueueController();
        ICallQueueController BuildCallQueueController();
        IContactsControllerV4 BuildContactsController();
        IStatusController BuildStatusController();
        IRelationsCallsController BuildRelationsCallsController();
        /// <summary>
        /// Named without the Controller suffix that the other methods use, but it returns an
        /// IPreferenceController like the rest.
        /// </summary>
        IPreferenceController BuildPreference();
        ITabsController BuildTabsController();
    }
}
