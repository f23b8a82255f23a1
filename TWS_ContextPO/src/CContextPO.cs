/*
 * Gives the program one shared entry point to its controllers, each built on demand by an injected
 * IFactory. A caller first assigns CContextPO.Factory, and the first read of
 * CContextPO.Controllers then creates a single CControllers bound to whatever factory is set at
 * that moment. Each CControllers property asks the factory for its controller on first read and
 * caches a non-null result, so later reads return the same instance. A null result is not cached,
 * so the next read calls the factory again.
 */
using System;
using TWS_Interface;
using TWS_Interface.Controllers;
using TWS_Logger;

namespace TWS_ContextPO
{
    public class CContextPO
    {
        /// <summary>
        /// Read only when Controllers builds its CControllers, so a later assignment through
        /// Factory does not reach an instance that already exists.
        /// </summary>
        private static IFactory _factory;
        /// <summary>
        /// Single instance, created on the first successful read of Controllers and never replaced
        /// afterwards.
        /// </summary>
        private static CControllers _controllers;

        public static IFactory Factory
        {
            // Must be assigned before the first read of Controllers. Otherwise the cached
            // CControllers holds a null factory, and every controller getter except Search throws
            // NullReferenceException. Search logs the exception and returns null.
            set { _factory = value; }
        }

        public static CControllers Controllers
        {
            get
            {
                try
                {
                    if (_controllers == null)
                    {
                        _controllers = new CControllers(_factory);
                    }
                    return _controllers;
                }
                catch
                {
                    // Any exception during creation ends here as null, and _controllers stays
                    // null, so the next read tries to create it again.
                    return null;
                }
            }
        }
    }

    public class CControllers
    {
        /// <summary>
        /// Internal, so other assemblies get an instance only through CContextPO.Controllers.
        /// </summary>
        internal CControllers(IFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Supplies every controller below; each field after it stays null until its property is
        /// first read.
        /// </summary>
        private IFactory _factory;
        private IEventsController _events;
        private ISearchController _search;
        private IAuthenticationController _authentication;
        private ICTIController _ctiController;
        private ICallEventController _callEventController;
        private ITimersController _timersController;
        private IListQueueController _listQueueController;
        private ICallQueueController _callQueueController;
        private IContactsControllerV4 _contactsController;
        private IStatusController _statusController;
        private IRelationsCallsController _relationCallsController;
        private IPreferenceController _preferenceController;
        private ITabsController _tabsController;

        public IEventsController Events
        {
            get
            {
                // Same pattern as every getter but Search: an exception from the factory reaches
                // the caller and leaves the field null, so the next read calls the factory again.
                if (_events == null)
                {
                    _events = _factory.BuildEventsController();
                }

                return _events;
            }
        }

        public ISearchController Search
        {
            get
            {
                // Only this getter catches factory exceptions. It logs them and returns null, and
                // construction is retried on the next read, while the other getters let the
                // exception reach the caller.
                try
                {
                    if (_search == null)
                    {
                        _search = _factory.BuildSearchController();
                    }
                }
                catch (Exception ex) { CLogger.Error(ex); }

                return _search;
            }
        }

        public IAuthenticationController Authentication
        {
            get
            {
                if (_authentication == null)
                {
                    _authentication = _factory.BuildAuthenticationController();
                }

                return _authentication;
            }
        }

        public ICTIController CTIController
        {
            get
            {
                if (_ctiController == null)
                {
                    _ctiController = _factory.BuildCTIController();
                }
                return _ctiController;
            }
        }

        public ICallEventController CallEventController
        {
            get
            {
                if (_callEventController == null)
                {
                    _callEventController = _factory.BuildCallEventController();
                }

                return _callEventController;
            }
        }

        public ITimersController TimersController
        {
            get
            {
                if (_timersController == null)
                {
                    _timersController = _factory.BuildTimersController();
                }

                return _timersController;
            }
        }

        public IListQueueController ListQueueController
        {
            get
            {
                if (_listQueueController == null)
                {
                    _listQueueController = _factory.BuildListQueueController();
                }
                return _listQueueController;
            }
        }

        public ICallQueueController CallQueueController
        {
            get
            {
                if (_callQueueController == null)
                {
                    _callQueueController = _factory.BuildCallQueueController();
                }

                return _callQueueController;
            }
        }

        public IContactsControllerV4 ContactsController
        {
            get
            {
                if (_contactsController == null)
                {
                    // The factory method has no V4 in its name, but its result must be assignable
                    // to IContactsControllerV4 for this line to compile.
                    _contactsController = _factory.BuildContactsController();
                }

                return _contactsController;
            }
        }

        public IStatusController StatusController
        {
            get
            {
                if (_statusController == null)
                {
                    _statusController = _factory.BuildStatusController();
                }
                return _statusController;
            }
        }

        public IRelationsCallsController RelationCallsController
        {
            get
            {
                if (_relationCallsController == null)
                {
                    _relationCallsController = _factory.BuildRelationsCallsController();
                }

                return _relationCallsController;
            }
        }

        public IPreferenceController PreferenceController
        {
            get
            {
                if (_preferenceController == null)
                {
                    // The factory method here is BuildPreference, not a Build...Controller name
                    // like the others.
                    _preferenceController = _factory.BuildPreference();
                }
                return _preferenceController;
            }
        }

        public ITabsController TabsController
        {
            get
            {
                if (_tabsController == null)
                {
                    // As with every getter, the cached instance is shared by all callers going
                    // through the same CControllers, so any state it keeps is seen by all of them.
                    _tabsController = _factory.BuildTabsController();
                }
                return _tabsController;
            }
        }
    }
}
