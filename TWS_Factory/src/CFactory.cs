/*
 * Creates the application's controllers behind their interfaces and publishes one factory in the
 * shared CContextPO context. The constructor is private, so Init is the only way to make a
 * factory, and it stores that factory in CContextPO.Factory. Each Build method creates a new
 * controller on every call. If that construction throws, the method returns null, so callers must
 * check the result.
 */
using TWS_ContextPO;
using TWS_Controllers;
using TWS_Interface;
using TWS_Interface.Controllers;


namespace TWS_Factory
{
    public class CFactory : IFactory
    {
        /// <summary>
        /// Calling Init again replaces the stored factory with a new instance.
        /// </summary>
        public static void Init ()
          {
            CContextPO.Factory = new CFactory ();
          }

        /// <summary>
        /// Being private, this keeps every instance going through Init.
        /// </summary>
        private CFactory ()
          {

          }


        #region Public Methods
        public IEventsController BuildEventsController ()
          {
            // The catch drops the exception and its details, leaving null as the only sign of
            // failure; all the Build methods below follow this same pattern.
            try { return new CEventsController (); }
            catch { return null; }
          }

        public IAuthenticationController BuildAuthenticationController ()
          {
            try { return new CAuthenticationController (); }
            catch { return null; }
          }

        public ICTIController BuildCTIController ()
          {
            // The CTI interface is implemented here by CToolKitController.
            try { return new CToolKitController (); }
            catch { return null; }
          }

        public ISearchController BuildSearchController ()
          {
            try { return new CSearchController (); }
            catch { return null; }
          }

        public ICallEventController BuildCallEventController ()
          {
            try { return new CCallEventController (); }
            catch { return null; }
          }

        public ITimersController BuildTimersController ()
          {
            try { return new CTimersController (); }
            catch { return null; }
          }

        public IListQueueController BuildListQueueController ()
          {
            try { return new CListQueueController (); }
            catch { return null; }
          }

        public ICallQueueController BuildCallQueueController ()
          {
            try { return new CCallQueueController (); }
            catch { return null; }
          }

        public IContactsControllerV4 BuildContactsController ()
          {
            // The class is named in full because its namespace is not among the usings.
            try { return new TWS_Controllers.TWS_ContactsController.CContactsControllerV4 (); }
            catch { return null; }
          }

        public IStatusController BuildStatusController ()
          {
            try { return new CStatusController (); }
            catch { return null; }
          }

        public IRelationsCallsController BuildRelationsCallsController ()
          {
            try { return new CRelationsCalls (); }
            catch { return null; }
          }

        public IPreferenceController BuildPreference ()
          {
            try { return new CPreferenceController (); }
            catch { return null; }
          }

        public ITabsController BuildTabsController ()
          {
            try { return new TWS_Controllers.TWS_TabsController.CTabsController (); }
            catch { return null; }
          }
        #endregion
    }
}
