/*
 * Contract the host implements to create every server controller. Callers of CContext.Controllers
 * see only the returned interfaces, so an implementation can be swapped without touching them.
 */
namespace TWS_Interfaces
{
    /// <summary>
    /// Builds the server controllers that TWS_Context.CControllers hands out. The host sets one
    /// implementation on CContext.Factory before the first controller is read.
    /// </summary>
    public interface IFactory
    {
        #region <controllers...>
        /// <summary>
        /// Several of the returned interfaces, such as ISecurityController and IUserController,
        /// declare no members, so callers can do nothing with them beyond holding the object their
        /// Build method returns.
        /// </summary>
        IAdminController BuildAdminController();
        IDialingPlanController BuildDialingPlanController();
        IParametersController BuildParametersController();
        IAuthorizationsController BuildAuthorizationsController();
        IUpdateController BuildUpdateController();
        ISecurityController BuildSecurityController();
        IContactsListsController BuildContactsListsController();
        ITokensController BuildTokensController();
        IContactsController BuildContactsController();
        IUserController BuildUserController();
        ICallLogsController BuildCallLogsController();
        IRulesController BuildRulesController();
        IMediaFileController BuildMediaFileController();
        IActionsController BuildActionsController();
        INotificationsController BuildNotificationsController();
        IApiKeysController BuildApiKeysController();
        IAstAdminController BuildAstAdminController();
        ICollaborationController BuildCollaborationController();
        #endregion
    }
}
