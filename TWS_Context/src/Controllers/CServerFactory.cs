/*
 * Builds the server's controllers for CContext.Controllers. Every Build method creates a new
 * instance on each call, and the factory keeps no state between calls; BuildApiKeysController is
 * the exception and returns null.
 */
using TWS_Interfaces;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// The server side's factory: builds the controllers that CContext.Controllers hands out.
    /// A host sets it once at start: CContext.Factory = new CServerFactory();
    /// </summary>
    public class CServerFactory : IFactory
    {

        //constructeur
        //--------------------------------------------------------
        public CServerFactory()
        { }


        //fonctions publiques
        //--------------------------------------------------------
        public IAdminController BuildAdminController() { return new CAdminController(); }
        public IDialingPlanController BuildDialingPlanController() { return new CDialingPlanController(); }
        public IParametersController BuildParametersController() { return new CParametersController(); }
        public IAuthorizationsController BuildAuthorizationsController() { return new CAuthorizationsController(); }
        /// <summary>
        /// Each call gives a separate CUpdateController with its own subscribers and timer. Another
        /// instance learns of this one's Publish only when its own CheckUpdates polls the database,
        /// within 10 s of its first subscription.
        /// </summary>
        public IUpdateController BuildUpdateController() { return new CUpdateController(); }
        public ISecurityController BuildSecurityController() { return new CSecurityController(); }
        public IContactsListsController BuildContactsListsController() { return new CContactsListsController(); }
        /// <summary>
        /// Each new CTokensController starts with an empty token cache.
        /// </summary>
        public ITokensController BuildTokensController() { return new CTokensController(); }
        public IContactsController BuildContactsController() { return new CContactsController(); }
        public IUserController BuildUserController() { return new CUserController(); }
        public ICallLogsController BuildCallLogsController() { return new CCallLogsController(); }
        public IRulesController BuildRulesController() { return new CRulesController(); }
        public IMediaFileController BuildMediaFileController() { return new CMediaFileController(); }
        public IActionsController BuildActionsController() { return new CActionsController(); }
        public INotificationsController BuildNotificationsController() { return new CNotificationsController(); }
        public IAstAdminController BuildAstAdminController() { return new CAstAdminController(); }
        public ICollaborationController BuildCollaborationController() { return new CCollaborationController(); }

        /// <summary>
        /// No server-side code reads CContext.Controllers.ApiKeys: no controller is built for it.
        /// </summary>
        public IApiKeysController BuildApiKeysController() { return null; }
    }
}
