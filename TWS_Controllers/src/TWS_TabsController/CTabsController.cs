/*
 * Keeps the list of tabs for a tab strip: contact-list tabs, plus one search tab and one
 * relation-calls tab that start hidden, and tracks which tab is selected. View commands delete,
 * select, show or hide tabs. Selecting a tab writes its ListGuid into
 * ContactsController.ListGuidFilter, so the contact view follows the active tab. Tabs are saved as
 * one semicolon-separated string in a user parameter through the web service. loadTabs rebuilds
 * them from the user profile and queues every change to the collection on the UI dispatcher. Every
 * public entry point and command handler logs exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TWS_ContextPO;
using DorsaLix;
using TWS_Interface;
using TWS_Interface.Controllers;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Extensions;
using TWS_Models.Utils;
using TWS_Models.ViewModels.TabControl;
using TWS_Models.WebManager;
using WPFLocalizeExtension.Engine;

namespace TWS_Controllers.TWS_TabsController
{
    public class CTabsController : ITabsController, INotifyPropertyChanged
    {
        /// <summary>
        /// Id of the last visible contact tab that was selected, captured by setNewSelectTab before
        /// each new selection. selectLastTabOrDefault uses it to return to that tab after a hidden
        /// or deleted tab loses the selection. While it is empty, no tab matches, so the first
        /// contact tab is chosen.
        /// </summary>
        private string _idLastSelectedContactTab = string.Empty;

        #region Constructor
        /// <summary>
        /// Each command handler catches and logs its own errors, so a failing command never reaches
        /// the view.
        /// </summary>
        public CTabsController()
        {
            try
            {
                Command_DeleteTab = new DelegateCommand<string>(onDeleteTab);
                Command_SearchResult = new DelegateCommand<bool?>(onSearchResult);
                Command_RelationsCallsView = new DelegateCommand<TWS_Models.ViewModels.RelationsCalls.CDisplayRelationsCalls>(onRelationsCallsView);
                Command_SelectTab = new DelegateCommand<CTabControl>(onSelectTab);
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }
        #endregion
        #region Variables

        /// <summary>
        /// Serves both as the property-change name for the TabsView property and as the name of the
        /// saved user parameter that holds the tab string.
        /// </summary>
        private const string paramTabName = "TabsView";

        private ObservableCollection<CTabControl> _tabsView;

        private CTabControl _selectedTab;

        private bool _canAddTab;

        #endregion

        #region Properties

        /// <summary>
        /// The getter creates the collection on first read. The setter replaces it and raises the
        /// change under paramTabName, which matches the property name.
        /// </summary>
        public ObservableCollection<CTabControl> TabsView
        {
            get
            {
                if (_tabsView == null)
                    _tabsView = new ObservableCollection<CTabControl>();
                return _tabsView;
            }
            set
            {
                _tabsView = value;
                OnPropertyChanged(paramTabName);
            }
        }

        /// <summary>
        /// The getter falls back to the first tab while nothing has been selected yet. The setter
        /// ignores null and sets IsSelected on the new tab only. Unlike setNewSelectTab, it does
        /// not clear the flag on other tabs or change the contact filter.
        /// </summary>
        public CTabControl SelectedTab
        {
            get
            {
                if (_selectedTab == null)
                    _selectedTab = TabsView.FirstOrDefault();
                return _selectedTab;
            }
            set
            {
                if (value != null)
                {
                    _selectedTab = value;
                    _selectedTab.IsSelected = true;
                    OnPropertyChanged("SelectedTab");
                }
            }
        }

        public bool CanAddTab
        {
            get
            {
                // Recomputed on every read, so a value given to the setter lasts only until the
                // next read. Adding is allowed while contact lists outnumber contact tabs. For
                // example, 3 lists and 2 contact tabs gives true, and 3 and 3 gives false.
                _canAddTab = CContextPO.Controllers.ContactsController.MyLists.Count > TabsView.Count(u => u.Type == TWS_Models.CEnum.ETabType.contact);
                return _canAddTab;
            }
            set
            {
                _canAddTab = value;
                OnPropertyChanged("CanAddTab");
            }
        }

        public DelegateCommand<string> Command_DeleteTab { get; private set; }
        /// <summary>
        /// A deletable tab is removed, and if it was selected the selection moves back through
        /// selectLastTabOrDefault. A tab that cannot be deleted stays in place and is pointed back
        /// at the list whose Guid is "0000", the same Guid loadTabs gives its default "All" tab.
        /// CanAddTab is re-announced because the number of contact tabs may have changed.
        /// </summary>
        private void onDeleteTab(string guid)
        {
            try
            {
                if (!string.IsNullOrEmpty(guid))
                {
                    CTabControl _tabRemove = _tabsView.FirstOrDefault(u => u.Id == guid);
                    if (_tabRemove.CanDeleted)
                    {
                        if (_tabRemove.IsSelected)
                        {
                            if (_tabsView.Remove(_tabRemove))
                            {
                                selectLastTabOrDefault();
                            }
                        }
                        else
                        {
                            _tabsView.Remove(_tabRemove);
                        }
                    }
                    else
                    {
                        var list = CContextPO.Controllers.ContactsController.MyLists.FirstOrDefault(u => u.Guid == "0000");
                        if (list != null)
                        {
                            _tabRemove.ListGuid = list.Guid;
                            _tabRemove.Name = list.Name;
                        }
                    }
                    OnPropertyChanged(paramTabName);
                    OnPropertyChanged("CanAddTab");
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        public DelegateCommand<bool?> Command_SearchResult { get; private set; }
        /// <summary>
        /// The result has three states. false hides the search tab and moves the selection away if
        /// that tab held it. true shows the tab and selects it. null shows it without changing the
        /// selection. In every case the tab's contacts are first reset to the current search
        /// result.
        /// </summary>
        private void onSearchResult(bool? result)
        {
            try
            {
                CTabControl _tabSearch = TabsView.FirstOrDefault(u => u.Type == TWS_Models.CEnum.ETabType.search);
                if (_tabSearch != null)
                {
                    _tabSearch.Contacts = CContextPO.Controllers.Search.SearchResult;

                    if (result == false)
                    {
                        _tabSearch.IsVisible = false;
                        if (_tabSearch.IsSelected)
                        {
                            selectLastTabOrDefault();
                        }
                    }
                    else
                    {
                        _tabSearch.IsVisible = true;
                        if (result == true)
                        {
                            onSelectTab(_tabSearch);
                        }
                    }
                    OnPropertyChanged(paramTabName);
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }


        public DelegateCommand<TWS_Models.ViewModels.RelationsCalls.CDisplayRelationsCalls> Command_RelationsCallsView { get; private set; }
        /// <summary>
        /// Follows the same pattern as onSearchResult: IsDisplay decides visibility, and IsActivate
        /// also selects the tab. Hiding a selected relations tab hands the selection back to the
        /// last contact tab.
        /// </summary>
        private void onRelationsCallsView(TWS_Models.ViewModels.RelationsCalls.CDisplayRelationsCalls dispRC)
        {
            try
            {
                CTabControl _tabRelations = TabsView.FirstOrDefault(u => u.Type == TWS_Models.CEnum.ETabType.relationCalls);
                if (_tabRelations != null)
                {
                    _tabRelations.Contacts = CContextPO.Controllers.RelationCallsController.ContactsRelationsCalls;

                    if (dispRC.IsDisplay )
                    {
                        _tabRelations.IsVisible = true;
                        if(dispRC.IsActivate )
                            onSelectTab(_tabRelations);
                    }
                    else
                    {
                        _tabRelations.IsVisible = false;
                        if (_tabRelations.IsSelected)
                        {
                            selectLastTabOrDefault();
                        }
                    }
                    OnPropertyChanged(paramTabName);
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }


        public DelegateCommand<CTabControl> Command_SelectTab { get; private set; }
        private void onSelectTab(CTabControl tab)
        {
            try
            {
                // Selection runs on the caller's thread, as in AddTab, so quick selections apply in
                // order and code right after onSelectTab sees the new selection.
                setNewSelectTab(tab);
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Makes one pass over the tabs. The check that records the last selected contact tab runs
        /// before that tab's IsSelected is rewritten, so it reads the old selection state. If
        /// several tabs were flagged selected, as after loading, the last matching contact tab in
        /// order is the one recorded. Only the tab whose Id matches is left selected. Its ListGuid
        /// then becomes the contact filter, and for the search and relations tabs that Guid is ""
        /// as set in loadTabs.
        /// </summary>
        private void setNewSelectTab(object tab)
        {
            try
            {
                CTabControl _tab = tab as CTabControl;
                TabsView.ForEach(u =>
                {
                    if (u.IsSelected && u.IsVisible && u.Type == TWS_Models.CEnum.ETabType.contact)
                    {
                        _idLastSelectedContactTab = u.Id;
                    }
                    if (u.Id != _tab.Id)
                    {
                        u.IsSelected = false;
                    }
                    else
                    {
                        u.IsSelected = true;
                        _selectedTab = u;
                    }
                });
                CContextPO.Controllers.ContactsController.ListGuidFilter = _selectedTab.ListGuid;
                OnPropertyChanged("SelectedTab");
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        #endregion
        #region Methods Public

        /// <summary>
        /// Only the contact type creates a tab, and any other type just re-raises the
        /// notifications. The new tab takes the first list not yet shown in a tab. It is added
        /// synchronously and then selected, which also updates the contact filter.
        /// </summary>
        public void AddTab(TWS_Models.CEnum.ETabType type)
        {
            try
            {
                if (CanAddTab)
                {
                    if (type == TWS_Models.CEnum.ETabType.contact)
                    {
                        CContactsListBindable list = getFirstSelectedContactsList();
                        CTabControl tab = new CTabControl()
                        {
                            ListGuid = list.Guid,
                            Type = type,
                            Name = list.Name,
                            IsSelected = true,
                            CanDeleted = true,
                            IsVisible = true,
                            Contacts = CContextPO.Controllers.ContactsController.ContactListView
                        };
                        TabsView.Add(tab);
                        setNewSelectTab(tab);
                    }
                    
                    OnPropertyChanged("CanAddTab");
                    OnPropertyChanged(paramTabName);
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Finds the stored tab by Id and copies the name and list Guid from the given tab. It then
        /// refreshes the contacts of the selected tab, which picks up the change when the edited
        /// tab is the selected one.
        /// </summary>
        public void UpdateTab(CTabControl tab)
        {
            try
            {
                var _tabUpdate = TabsView.FirstOrDefault(u => u.Id == tab.Id);
                _tabUpdate.Name = tab.Name;
                _tabUpdate.ListGuid = tab.ListGuid;
                RefreshSelectedTabContacts();
                OnPropertyChanged(paramTabName);
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Each tab's save string is followed by ";". For example, two tabs give "A;B;". The
        /// trailing separator yields an empty last piece on load, and buildCTabControlByPref
        /// returns null for it. Every tab in the collection is included, the hidden ones as well.
        /// </summary>
        public void SaveTabs()
        {
            try
            {
                string tabPrefs = string.Empty;

                foreach (var tab in TabsView)
                {
                    tabPrefs += tab.GetSaveString() + ";";
                }
                CMiniParameter cmp = new CMiniParameter();
                cmp.Application = "TWS-SMT";
                cmp.Name = paramTabName;
                cmp.Value = tabPrefs;
                saveMiniParameter(cmp);
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        public void LoadTabs()
        {
            try
            {
                loadTabs();
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Applies to contact tabs only. It reassigns the shared ContactListView and re-sorts it.
        /// </summary>
        public void RefreshSelectedTabContacts()
        {
            try
            {
                if (SelectedTab != null && SelectedTab.Type == TWS_Models.CEnum.ETabType.contact)
                {
                    SelectedTab.Contacts = CContextPO.Controllers.ContactsController.ContactListView;
                    SelectedTab.SortManager();

                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Only raises the change for the collection, so the view re-reads the tabs that are
        /// already there.
        /// </summary>
        public void RefreshTabsView()
        {
            try
            {
                OnPropertyChanged(paramTabName);
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        #endregion
        #region Methods Privates
        /// <summary>
        /// Subtracts the Guids already used by tabs from the Guids in MyLists and keeps MyLists
        /// order. For example, lists [0000, L1, L2] and tabs [0000, "", "", L1] leave L2. When
        /// every list already has a tab, firstGuid is null and no list matches, so null is
        /// returned. It also returns null after a logged exception.
        /// </summary>
        private CContactsListBindable getFirstSelectedContactsList()
        {
            CContactsListBindable list = null;
            try
            {
                var listGuidTabs = TabsView.Select(u => u.ListGuid).ToArray();
                var listGuidLists = CContextPO.Controllers.ContactsController.MyLists.Select(u => u.Guid).ToArray();

                var firstGuid = listGuidLists.Except(listGuidTabs).FirstOrDefault();

                list = CContextPO.Controllers.ContactsController.MyLists.FirstOrDefault(u => u.Guid == firstGuid);
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
            return list;
        }

        /// <summary>
        /// Prefers the tab recorded in _idLastSelectedContactTab. If that tab is gone, it falls
        /// back to the first contact tab.
        /// </summary>
        private void selectLastTabOrDefault()
        {
            try
            {
                CTabControl _tabSelected = TabsView.FirstOrDefault(u => u.Id == _idLastSelectedContactTab);
                if (_tabSelected == null)
                {
                    onSelectTab(TabsView.FirstOrDefault(u => u.Type == TWS_Models.CEnum.ETabType.contact));
                }
                else
                {
                    onSelectTab(_tabSelected);
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
        }

        /// <summary>
        /// Saved tabs are restored only into an empty collection. Each tab is built on the calling
        /// thread, but each Add is queued on the dispatcher.
        /// </summary>
        private void loadTabs()
        {
            try
            {
                var cmp = CDataUtils.UserProfile.Parameters.FirstOrDefault(u => u.Name == paramTabName);
                if (cmp != null && !string.IsNullOrEmpty(cmp.Value))
                {
                    var arrayTabPref = cmp.Value.Split(';');
                    if (_tabsView.Count < 1)
                    {
                        foreach (var tabPrefs in arrayTabPref)
                        {
                            CTabControl tab = buildCTabControlByPref(tabPrefs);

                            if (tab != null && !string.IsNullOrEmpty(tab.Name))
                            {
                                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    _tabsView.Add(tab);
                                }), null);
                            }
                        }
                    }

                }

                // This block is queued after the Adds above at the same priority, so it runs after
                // them and its count check already sees the restored tabs. It adds the default
                // "All" tab when nothing was restored. It then inserts search at index 1 and
                // relations at index 2, directly after the first tab.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (_tabsView.Count == 0)
                    {
                        _tabsView.Add(new CTabControl()
                        {
                            CanDeleted = false,
                            IsSelected = true,
                            IsVisible = true,
                            ListGuid = "0000",
                            Name = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "All", LocalizeDictionary.Instance.Culture),
                            Type = TWS_Models.CEnum.ETabType.contact,
                            Contacts = CContextPO.Controllers.ContactsController.ContactListView
                        });
                    }
                    // A second load finds the hidden tabs already in and adds nothing more.
                    if (_tabsView.Any(u => u.Type == TWS_Models.CEnum.ETabType.search))
                        return;
                    _tabsView.Insert(1, new CTabControl()
                    {
                        CanDeleted = false,
                        IsSelected = true,
                        IsVisible = false,
                        ListGuid = "",
                        Name = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "Search", LocalizeDictionary.Instance.Culture),
                        Type = TWS_Models.CEnum.ETabType.search,
                        Contacts = CContextPO.Controllers.Search.SearchResult
                    });

                    _tabsView.Insert(2, new CTabControl()
                    {
                        CanDeleted = false,
                        IsSelected = true,
                        IsVisible = false,
                        ListGuid = "",
                        Name = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "Relationship", LocalizeDictionary.Instance.Culture),
                        Type = TWS_Models.CEnum.ETabType.relationCalls,
                        Contacts = CContextPO.Controllers.RelationCallsController.ContactsRelationsCalls
                    });

                    if (_tabsView.Count > 0)
                    {
                        // The first tab is always made non-deletable, so onDeleteTab resets it
                        // rather than removing it. The saved "true" marker decides the starting
                        // contact tab, and tab 0 is used if none carries it. The search and
                        // relations tabs are also flagged selected, but onSelectTab clears them.
                        _tabsView[0].CanDeleted = false;
                        var selectedTabControl = TabsView.FirstOrDefault(u => u.Type == TWS_Models.CEnum.ETabType.contact && u.IsSelected);
                        if (selectedTabControl != null)
                        {
                            onSelectTab(selectedTabControl);
                        }
                        else
                        {
                            onSelectTab(TabsView[0]);
                        }
                    }

                }), null);
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
            // Raised straight away, before the queued dispatcher work has run, so it reflects the
            // collection as it stands at this point.
            OnPropertyChanged(paramTabName);
        }

        /// <summary>
        /// Each piece has the form list part, optionally followed by "_" and filters. The list part
        /// is the list Guid with "true" appended when the tab was selected. For example, "L1true_f"
        /// gives ListGuid "L1", IsSelected true and filters "f". An empty piece gives null. An
        /// empty list part gives a tab with no name, which loadTabs discards. A Guid missing from
        /// MyLists throws, is logged, and also gives null.
        /// </summary>
        private CTabControl buildCTabControlByPref(string tabPref)
        {
            CTabControl ctc = new CTabControl();
            try
            {
                if (!string.IsNullOrEmpty(tabPref))
                {
                    var tp = tabPref.Split('_');
                    if (tp != null && tp.Length > 0)
                    {
                        var listPart = tp[0];
                        if (!string.IsNullOrEmpty(listPart))
                        {
                            ctc.CanDeleted = true;
                            ctc.Contacts = CContextPO.Controllers.ContactsController.ContactListView;
                            ctc.IsSelected = listPart.Contains("true");
                            ctc.IsVisible = true;
                            ctc.ListGuid = listPart.Replace("true", "");
                            ctc.Name = CContextPO.Controllers.ContactsController.MyLists.FirstOrDefault(u => u.Guid == ctc.ListGuid).Name;
                            ctc.Type = TWS_Models.CEnum.ETabType.contact;
                            if (tp.Length > 1)
                            {
                                ctc.SetFilters(tp[1]);
                            }
                        }
                    }
                    return ctc;
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Sends the single parameter as an array together with the session token. There is no
        /// catch here, so failures reach SaveTabs, which logs them.
        /// </summary>
        private void saveMiniParameter(CMiniParameter cmp)
        {
            List<CMiniParameter> list = new List<CMiniParameter>();
            list.Add(cmp);
            CWebServicesManager.Instance.User.Client.TWS_SetParametersForUser(CDataUtils.Token, list.ToArray());

        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
