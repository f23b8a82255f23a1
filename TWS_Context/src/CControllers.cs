/*
 * Builds each controller interface through an IFactory on first request and hands back the same
 * instance afterwards, with one private field per controller. CContext.Controllers creates it with
 * the factory set on CContext at that moment. No lock guards the null tests. A factory method that
 * returns null is called again on the next read, since the field stays null.
 */
using TWS_Interfaces;

namespace TWS_Context
{
    public class CControllers
    {

        //constructeur prive
        //--------------------------------------------------------
        private IFactory _factory = null;
        /// <summary>
        /// A null factory is accepted here and only fails, with a NullReferenceException, at the
        /// first property read.
        /// </summary>
        internal CControllers(IFactory factory)
        {
            _factory = factory;
        }


        //fonctions publiques
        //--------------------------------------------------------
        private IAdminController _admin = null;
        public IAdminController Admin
        {
            get
            {
                if (_admin == null)
                {
                    // Each property follows this shape: test the field, call the matching Build
                    // method once, return the field.
                    _admin = _factory.BuildAdminController();
                }
                return _admin;
            }
        }


        private IDialingPlanController _dialingPlan = null;
        public IDialingPlanController DialingPlan
        {
            get
            {
                if (_dialingPlan == null)
                {
                    _dialingPlan = _factory.BuildDialingPlanController();
                }
                return _dialingPlan;
            }
        }


        private IParametersController _parameters = null;
        /// <summary>
        /// CContext reads parameters through this for DataPath, DataURL and TwsVariant, so the
        /// factory must be set before any of those.
        /// </summary>
        public IParametersController Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = _factory.BuildParametersController();
                }
                return _parameters;
            }
        }


        private IAuthorizationsController _authorizations = null;
        public IAuthorizationsController Authorizations
        {
            get
            {
                if (_authorizations == null)
                {
                    _authorizations = _factory.BuildAuthorizationsController();
                }
                return _authorizations;
            }
        }

 
        private IUpdateController _update = null;
        /// <summary>
        /// CCacheBase and CDomainsByCompanyCache subscribe through this, so creating the first
        /// cache builds the update controller.
        /// </summary>
        public IUpdateController Update
        {
            get
            {
                if (_update == null)
                {
                    _update = _factory.BuildUpdateController();
                }
                return _update;
            }
        }


        private ISecurityController _security = null;
        public ISecurityController Security
        {
            get
            {
                if (_security == null)
                {
                    _security = _factory.BuildSecurityController();
                }
                return _security;
            }
        }


        private IContactsListsController _contactsLists = null;
        public IContactsListsController ContactsLists
        {
            get
            {
                if (_contactsLists == null)
                {
                    _contactsLists = _factory.BuildContactsListsController();
                }
                return _contactsLists;
            }
        }

        private ITokensController _tokens = null;
        public ITokensController Tokens
        {
            get
            {
                if (_tokens == null)
                {
                    _tokens = _factory.BuildTokensController();
                }
                return _tokens;
            }
        }

        private IContactsController _contacts = null;
        public IContactsController Contacts
        {
            get
            {
                if (_contacts == null)
                {
                    _contacts = _factory.BuildContactsController();
                }
                return _contacts;
            }
        }

        private IUserController _user = null;
        public IUserController User
        {
            get
            {
                if (_user == null)
                {
                    _user = _factory.BuildUserController();
                }
                return _user;
            }
        }

        private ICallLogsController _callLogs = null;
        public ICallLogsController CallLogs
        {
            get
            {
                if (_callLogs == null)
                {
                    _callLogs = _factory.BuildCallLogsController();
                }
                return _callLogs;
            }
        }

        private IRulesController _rules = null;
        public IRulesController Rules
        {
            get
            {
                if (_rules == null)
                {
                    _rules = _factory.BuildRulesController();
                }
                return _rules;
            }
        }

        private IMediaFileController _mediaFiles = null;
        public IMediaFileController MediaFiles
        {
            get
            {
                if (_mediaFiles == null)
                {
                    _mediaFiles = _factory.BuildMediaFileController();
                }
                return _mediaFiles;
            }
        }

        private IActionsController _actions = null;
        public IActionsController Actions
        {
            get
            {
                if (_actions == null)
                {
                    _actions = _factory.BuildActionsController();
                }
                return _actions;
            }
        }

        private INotificationsController _notifications = null;
        public INotificationsController Notifications
        {
            get
            {
                if (_notifications == null)
                {
                    _notifications = _factory.BuildNotificationsController();
                }
                return _notifications;
            }
        }


        private IApiKeysController _apiKeys = null;
        public IApiKeysController ApiKeys
        {
            get
            {
                if (_apiKeys == null)
                {
                    _apiKeys = _factory.BuildApiKeysController();
                }
                return _apiKeys;
            }
        }

        private IAstAdminController _astAdminController = null;
        public IAstAdminController AstAdminController
        {
            get
            {
                if (_astAdminController == null)
                {
                    _astAdminController = _factory.BuildAstAdminController();
                }
                return _astAdminController;
            }
        }
        private ICollaborationController _collaborationController = null;
        public ICollaborationController CollaborationController
        {
            get
            {
                if (_collaborationController == null)
                {
                    _collaborationController = _factory.BuildCollaborationController();
                }
                return _collaborationController;
            }
        }

    }
}
