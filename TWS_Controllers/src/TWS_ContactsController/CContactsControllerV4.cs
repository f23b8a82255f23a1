using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using TWS_ContextPO;
using TWS_Interface.Controllers;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Contact;
using TWS_Models.Utils;
using TWS_Models.WebManager;
using WPFLocalizeExtension.Engine;

namespace TWS_Controllers.TWS_ContactsController
{
    /// <summary>
    /// The user's contact lists and their contacts, read through the user web service. MyLists
    /// starts with the "All" list (guid "0000"); ContactListView holds the contacts of the list
    /// chosen by ListGuidFilter that match the search text, and is refilled in place since the
    /// contacts tabs keep it. Also the contact editor (EditingContact) and the list manager.
    /// </summary>
    public class CContactsControllerV4 : IContactsControllerV4, INotifyPropertyChanged
    {
        #region Variables

        private const string allListGuid = "0000";

        /// <summary>
        /// Brushes.Transparent.ToString(): the connection colour of an idle line.
        /// </summary>
        private const string transparentColor = "#00FFFFFF";

        private List<CContactExt> _allContacts = new List<CContactExt>();

        private CContactsListsManager _myLists = new CContactsListsManager();

        private ObservableCollection<CContactExt> _contactListView = new ObservableCollection<CContactExt>();

        private ObservableCollection<CContactsListBindable> _managerViewLists = new ObservableCollection<CContactsListBindable>();

        private ObservableCollection<CContactsListBindable> _listWithEditingContact = new ObservableCollection<CContactsListBindable>();

        private ObservableCollection<CContactsListBindable> _listWithoutEditingContact = new ObservableCollection<CContactsListBindable>();

        private string _listGuidFilter = allListGuid;

        private string _searchText = string.Empty;

        private CContactExt _selectedContact;

        private CContactExt _editingContact;

        private CContactsListBindable _mySelectedListInManagerView;

        /// <summary>
        /// Set while the list manager shows the public lists rather than the user's own.
        /// </summary>
        private bool _isManagerViewPublic = false;

        /// <summary>
        /// Set once the first use has read the lists and contacts from the server.
        /// </summary>
        private bool _isLoaded = false;

        #endregion

        #region Constructor

        public CContactsControllerV4()
        {
            try
            {
                Command_UpdateGlobalPresence = new DelegateCommand(RefreshGlobalPresence);
                Command_Refresh = new DelegateCommand(onRefresh);
                Command_ShowMyContactsList = new DelegateCommand(onShowMyContactsList);
                Command_ShowPublicContactsList = new DelegateCommand(onShowPublicContactsList);
                if (CContextPO.Controllers.Events != null)
                {
                    CContextPO.Controllers.Events.CallSupervisionEvent += events_CallSupervisionEvent;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion

        #region Properties

        public CContactsListsManager MyLists
        {
            get { ensureLoaded(); return _myLists; }
        }

        public ObservableCollection<CContactExt> ContactListView
        {
            get { ensureLoaded(); return _contactListView; }
        }

        /// <summary>
        /// Lists shown in the list manager: the user's own lists or the public lists.
        /// </summary>
        public ObservableCollection<CContactsListBindable> ManagerViewLists
        {
            get { return _managerViewLists; }
            set
            {
                _managerViewLists = value;
                OnPropertyChanged("ManagerViewLists");
            }
        }

        /// <summary>
        /// Guid of the list whose contacts ContactListView shows; "0000" or empty shows all of them.
        /// </summary>
        public string ListGuidFilter
        {
            get { return _listGuidFilter; }
            set
            {
                _listGuidFilter = value;
                refreshContactListView();
            }
        }

        public CContactExt SelectedContact
        {
            get { return _selectedContact; }
            set
            {
                _selectedContact = value;
                OnPropertyChanged("SelectedContact");
            }
        }

        /// <summary>
        /// The list selected in the list manager; selecting one fills its ContactsView.
        /// </summary>
        public CContactsListBindable MySelectedListInManagerView
        {
            get { return _mySelectedListInManagerView; }
            set
            {
                _mySelectedListInManagerView = value;
                ensureLoaded();
                if (value != null)
                {
                    value.ContactsView = new ObservableCollection<CContactExt>(_allContacts.Where(c => isInList(c, value.Guid)));
                }
                OnPropertyChanged("MySelectedListInManagerView");
            }
        }

        /// <summary>
        /// The contact being created (CreateContact) or, when none is, a copy of the selected
        /// contact to edit.
        /// </summary>
        public CContactExt EditingContact
        {
            get
            {
                if (_editingContact == null && SelectedContact != null)
                {
                    _editingContact = (CContactExt)SelectedContact.Clone();
                    _editingContact.PersonalInfos = CUtils.CopyObject<CPersonalInfos, CPersonalInfos>(SelectedContact.PersonalInfos);
                    _editingContact.PersonalInfos.ContactsListsGuids = getListsGuids(SelectedContact).ToList();
                }
                return _editingContact;
            }
        }

        public ObservableCollection<CContactsListBindable> ListWithEditingContact
        {
            get { return _listWithEditingContact; }
        }

        public ObservableCollection<CContactsListBindable> ListWithoutEditingContact
        {
            get { return _listWithoutEditingContact; }
        }

        /// <summary>
        /// True while one of the user's lists does not hold the edited contact yet.
        /// </summary>
        public bool CanAddEditingContactInAList
        {
            get { return ListWithoutEditingContact.Count > 0; }
        }

        public DelegateCommand Command_UpdateGlobalPresence { get; private set; }

        public DelegateCommand Command_Refresh { get; private set; }

        public DelegateCommand Command_ShowMyContactsList { get; private set; }

        public DelegateCommand Command_ShowPublicContactsList { get; private set; }

        #endregion

        #region Contacts

        /// <summary>
        /// null switches transfer off on every contact; otherwise a contact can take the call when
        /// it is not the other party of the call.
        /// </summary>
        public void SetCanTransfert(CGenericUser[] users)
        {
            try
            {
                ensureLoaded();
                foreach (CContactExt contactExt in _allContacts)
                {
                    contactExt.CanTransfertCall = users != null && CDataUtils.SetCanTransfert(users, contactExt);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        public CContactExt GetPersonByPersonGuid(string personGuid)
        {
            try
            {
                ensureLoaded();
                if (!string.IsNullOrEmpty(personGuid))
                {
                    // A contact found by the directory search (a transfer to it) is known too.
                    return _allContacts.FirstOrDefault(c => c.PersonGuid == personGuid)
                        ?? CContextPO.Controllers.Search.SearchResult.FirstOrDefault(c => c.PersonGuid == personGuid);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Keeps in ContactListView the contacts whose name, company or a phone contains the text;
        /// an empty text shows the whole list again.
        /// </summary>
        public void SearchContacts(string text)
        {
            _searchText = text == null ? string.Empty : text.Trim();
            refreshContactListView();
        }

        /// <summary>
        /// Recomputes the presence colour of every contact from the presence sources chosen in the
        /// preferences.
        /// </summary>
        public void RefreshGlobalPresence()
        {
            try
            {
                IPreferenceController preference = CContextPO.Controllers.PreferenceController;
                foreach (CContactExt contactExt in _allContacts.ToArray())
                {
                    contactExt.ColorGlobalPresence = CDataUtils.GlobalPresence(contactExt, preference.IsTWSPresence, preference.IsCalendarPresence, preference.IsTelephonyPresence);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// The state of a supervised device reaches the contacts and search results having that
        /// phone: its state, its message and, while it rings, the delivered-call colour; a cleared
        /// call sets them back to an idle line.
        /// </summary>
        private void events_CallSupervisionEvent(object sender, EventArgs e)
        {
            try
            {
                CGenericConnectionSupervision supervision = (CGenericConnectionSupervision)sender;
                if (supervision == null || string.IsNullOrEmpty(supervision.m_deviceNumber))
                    return;
                bool isCleared = supervision.m_currentState == EConnectionState.ConnectionCleared || supervision.m_currentState == EConnectionState.CallStateNone;
                EConnectionState state = isCleared ? EConnectionState.ConnectionCleared : supervision.m_currentState;
                string message = isCleared ? string.Empty : CDataUtils.GetSupervisionMessage(supervision);
                string color = supervision.m_currentState == EConnectionState.CallStateAlerting ? CContextPO.Controllers.PreferenceController.GetParameterValue("DeliveredCallColor") : transparentColor;
                runOnUIThread(() =>
                {
                    foreach (CContactExt contactExt in _allContacts.Concat(CContextPO.Controllers.Search.SearchResult).Where(c => c.PhonesExt != null && c.PhonesExt.Any(p => p != null && p.Value == supervision.m_deviceNumber)).ToArray())
                    {
                        contactExt.ConnectionState = state;
                        contactExt.SupervisionMessage = message;
                        contactExt.ColorConnectionState = color;
                        contactExt.RefreshContactMessage();
                    }
                });
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion

        #region Lists

        public void RenameList(string listGuid, string name)
        {
            try
            {
                CContactsListBindable list = MyLists.FirstOrDefault(l => l.Guid == listGuid);
                if (list != null && !string.IsNullOrWhiteSpace(name) && list.Name != name)
                {
                    list.Name = name;
                    saveList(list);

                    // The contacts tabs of this list take its new name.
                    foreach (var tab in CContextPO.Controllers.TabsController.TabsView.Where(t => t.ListGuid == listGuid).ToArray())
                    {
                        tab.Name = name;
                        CContextPO.Controllers.TabsController.UpdateTab(tab);
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Creates a list named name followed by the first number from n that no list of the user
        /// has, for example "new1", then shows the user's lists again.
        /// </summary>
        public void CreateContactsList(string name, int n, bool isPublic)
        {
            try
            {
                while (MyLists.Any(l => l.Name == name + n))
                {
                    n++;
                }

                CContactsListBindable list = createList(name + n);
                if (list != null)
                {
                    if (isPublic)
                    {
                        list.IsPublic = true;
                        saveList(list);
                    }
                    MyLists.Add(list);
                    onShowMyContactsList();
                    // The new list has no tab yet: "+" for tabs is enabled again.
                    CContextPO.Controllers.TabsController.CanAddTab = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        public void SetPublicList(CContactsListBindable list, bool isPublic)
        {
            try
            {
                if (list != null)
                {
                    list.IsPublic = isPublic;
                    saveList(list);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Makes the public list one of the user's lists: a list of the user's that refers to it
        /// and keeps its owner's names. Then reloads the lists.
        /// </summary>
        public void AddPublicContactsList(CContactsListBindable publicList)
        {
            try
            {
                CContactsListBindable list = createList(publicList.Name);
                if (list != null)
                {
                    list.PublicIdentifier = publicList.PublicIdentifier;
                    list.OwnerLastname = publicList.OwnerLastname;
                    list.OwnerFirstname = publicList.OwnerFirstname;
                    saveList(list);
                    onRefresh();
                    // The added list has no tab yet: "+" for tabs is enabled again.
                    CContextPO.Controllers.TabsController.CanAddTab = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Takes the list out of the user's lists (the server deletes it when the user owns it)
        /// with its contacts tabs, then reloads the lists.
        /// </summary>
        public void DeleteContactsList(string listGuid)
        {
            try
            {
                CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.User.Client.TWS_DeleteContactsList(CDataUtils.Token, listGuid);
                CLogger.Info("TWS_DeleteContactsList(" + listGuid + ") : " + err.ToString());
                if (err == CEnum.EError.ok)
                {
                    foreach (var tab in CContextPO.Controllers.TabsController.TabsView.Where(t => t.ListGuid == listGuid).ToArray())
                    {
                        CContextPO.Controllers.TabsController.Command_DeleteTab.Execute(tab.Id);
                    }
                }
                onRefresh();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Takes the list out of the contact's lists and saves the contact.
        /// </summary>
        public void DeleteContactFromContactList(string listGuid, CContactExt contact)
        {
            try
            {
                if (contact != null && contact.PersonalInfos != null && contact.PersonalInfos.ContactsListsGuids != null)
                {
                    contact.PersonalInfos.ContactsListsGuids.Remove(listGuid);
                    saveContact(contact);

                    // The list shown in the manager may be an earlier copy than the one in MyLists.
                    CContactsListBindable list = _mySelectedListInManagerView != null && _mySelectedListInManagerView.Guid == listGuid ? _mySelectedListInManagerView : MyLists.FirstOrDefault(l => l.Guid == listGuid);
                    if (list != null)
                    {
                        list.RemoveContact(contact);
                    }
                    refreshContactListView();
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion

        #region Contact editor

        /// <summary>
        /// Starts editing a new contact, already in the given list.
        /// </summary>
        public void CreateContact(string listGuid)
        {
            try
            {
                CContactExt contact = new CContactExt();
                contact.IsEditable = true;
                contact.PhonesExt = new List<CPhoneExt>();
                // The new contact starts with one empty phone line.
                contact.AddPhone(string.Empty, null);
                contact.EmailsExt = new List<CContactInfo>();
                contact.PersonalInfos = new CPersonalInfos();
                contact.PersonalInfos.ContactsListsGuids = new List<string>();
                if (!string.IsNullOrEmpty(listGuid) && listGuid != allListGuid)
                {
                    contact.PersonalInfos.ContactsListsGuids.Add(listGuid);
                }
                _editingContact = contact;
                UpdateContactsListsOfEditingContact();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Splits the user's lists into those that hold the edited contact and the others.
        /// </summary>
        public void UpdateContactsListsOfEditingContact()
        {
            try
            {
                ListWithEditingContact.Clear();
                ListWithoutEditingContact.Clear();
                if (EditingContact != null)
                {
                    foreach (CContactsListBindable list in MyLists.Where(l => l.Guid != allListGuid && l.IsOwner))
                    {
                        if (EditingContact.PersonalInfos != null && EditingContact.PersonalInfos.ContactsListsGuids != null && EditingContact.PersonalInfos.ContactsListsGuids.Contains(list.Guid))
                            ListWithEditingContact.Add(list);
                        else
                            ListWithoutEditingContact.Add(list);
                    }
                }
                OnPropertyChanged("CanAddEditingContactInAList");
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Saves the edited contact through the web service, then updates the relation calls that
        /// named it by one of its phone numbers.
        /// </summary>
        public void SaveEditingContact()
        {
            try
            {
                if (EditingContact != null)
                {
                    EditingContact.Phones = EditingContact.PhonesExt.Select(p => CUtils.CopyObject<CContactInfo, CPhoneExt>(p)).ToList();
                    EditingContact.Emails = EditingContact.EmailsExt;
                    CContact saved = saveContact(EditingContact);
                    if (saved != null)
                    {
                        // The contact card shows the saved contact.
                        SelectedContact = GetPersonByPersonGuid(saved.PersonGuid);
                        CContextPO.Controllers.RelationCallsController.UpdateContactInRelationCalls(new CContactExt(saved));
                    }
                }
                _editingContact = null;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        public void CancelEditingContact()
        {
            _editingContact = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the lists and contacts on first use, not in the constructor: the relation calls
        /// indexed after the load look their contacts up through CContextPO, which holds this
        /// controller only once it is built.
        /// </summary>
        private void ensureLoaded()
        {
            if (!_isLoaded)
            {
                _isLoaded = true;
                loadContacts();
            }
        }

        /// <summary>
        /// Reads the user's lists and contacts, then indexes the relation calls, which look their
        /// contacts up here.
        /// </summary>
        private void loadContacts()
        {
            try
            {
                CContactsList[] lists = CWebServicesManager.Instance.User.Client.TWS_GetMyContactsLists(CDataUtils.Token);
                CContact[] contacts = CWebServicesManager.Instance.User.Client.TWS_GetMyContacts(CDataUtils.Token);

                runOnUIThread(() =>
                {
                    MyLists.Clear();
                    CContactsListBindable allList = new CContactsListBindable();
                    allList.Guid = allListGuid;
                    allList.Name = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "All", LocalizeDictionary.Instance.Culture);
                    MyLists.Add(allList);
                    if (lists != null)
                    {
                        foreach (CContactsList list in lists.Where(l => l != null))
                        {
                            MyLists.Add(CUtils.CopyObject<CContactsListBindable, CContactsList>(list));
                        }
                    }
                });

                // The user's own contacts can be edited; users of the directory cannot.
                _allContacts = contacts == null ? new List<CContactExt>() : contacts.Where(c => c != null).Select(c => new CContactExt(c) { IsEditable = !c.IsUser }).ToList();
                RefreshGlobalPresence();
                refreshContactListView();

                CContextPO.Controllers.RelationCallsController.InitDataRelationCalls();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void onRefresh()
        {
            loadContacts();
            // The list manager shows and changes the reloaded lists; its selected list is the
            // reloaded one, with the reloaded contacts.
            if (_isManagerViewPublic)
                onShowPublicContactsList();
            else
                onShowMyContactsList();
            MySelectedListInManagerView = _mySelectedListInManagerView == null ? null : ManagerViewLists.FirstOrDefault(l => l.Guid == _mySelectedListInManagerView.Guid);
            CContextPO.Controllers.TabsController.RefreshSelectedTabContacts();
        }

        private void onShowMyContactsList()
        {
            _isManagerViewPublic = false;
            ManagerViewLists = new ObservableCollection<CContactsListBindable>(MyLists.Where(l => l.Guid != allListGuid));
        }

        private void onShowPublicContactsList()
        {
            try
            {
                _isManagerViewPublic = true;
                CContactsList[] lists = CWebServicesManager.Instance.User.Client.TWS_GetPublicContactsLists(CDataUtils.Token);
                ManagerViewLists = new ObservableCollection<CContactsListBindable>(lists == null ? new CContactsListBindable[0] : lists.Where(l => l != null).Select(l => CUtils.CopyObject<CContactsListBindable, CContactsList>(l)));
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Creates a list of the user's named name through the web service; null when none is
        /// created.
        /// </summary>
        private CContactsListBindable createList(string name)
        {
            CContactsList contactsList = new CContactsList();
            contactsList.Name = name;
            contactsList.OwnerGuid = CDataUtils.UserProfile.User.Guid;

            CContactsList created = CWebServicesManager.Instance.User.Client.TWS_CreateContactsList(CDataUtils.Token, contactsList);
            return created == null ? null : CUtils.CopyObject<CContactsListBindable, CContactsList>(created);
        }

        private void saveList(CContactsListBindable list)
        {
            CEnum.EError err = (CEnum.EError)CWebServicesManager.Instance.User.Client.TWS_UpdateContactsList(CDataUtils.Token, CUtils.CopyObject<CContactsList, CContactsListBindable>(list));
            CLogger.Info("TWS_UpdateContactsList(" + list.Guid + ") : " + err.ToString());
        }

        /// <summary>
        /// Saves a contact and puts the saved version in place of the old one; null on failure.
        /// </summary>
        private CContact saveContact(CContactExt contact)
        {
            CContact saved = CWebServicesManager.Instance.User.Client.TWS_SaveContact(CDataUtils.Token, contact.ToCContact());
            if (saved != null)
            {
                CContactExt savedExt = new CContactExt(saved) { IsEditable = !saved.IsUser };
                CContactExt old = _allContacts.FirstOrDefault(c => !string.IsNullOrEmpty(c.PersonGuid) && c.PersonGuid == saved.PersonGuid);
                if (old != null)
                    _allContacts[_allContacts.IndexOf(old)] = savedExt;
                else
                    _allContacts.Add(savedExt);
                refreshContactListView();
            }
            return saved;
        }

        private static IEnumerable<string> getListsGuids(CContactExt contact)
        {
            if (contact.PersonalInfos != null && contact.PersonalInfos.ContactsListsGuids != null)
                return contact.PersonalInfos.ContactsListsGuids;
            return new string[0];
        }

        private static bool isInList(CContactExt contact, string listGuid)
        {
            return string.IsNullOrEmpty(listGuid) || listGuid == allListGuid || getListsGuids(contact).Contains(listGuid);
        }

        private bool isSearched(CContactExt contact)
        {
            if (string.IsNullOrEmpty(_searchText))
                return true;
            return contains(contact.Lastname) || contains(contact.Firstname) || contains(contact.Company)
                || (contact.PhonesExt != null && contact.PhonesExt.Any(p => p != null && contains(p.Value)));
        }

        private bool contains(string value)
        {
            return value != null && value.IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Refills ContactListView in place, on the UI thread since the tabs are bound to it.
        /// </summary>
        private void refreshContactListView()
        {
            try
            {
                ensureLoaded();
                CContactExt[] contacts = _allContacts.Where(c => isInList(c, _listGuidFilter) && isSearched(c)).ToArray();
                runOnUIThread(() =>
                {
                    ContactListView.Clear();
                    foreach (CContactExt contact in contacts)
                    {
                        ContactListView.Add(contact);
                    }
                });
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Runs the action on the application's UI thread; where there is no WPF application, on
        /// the calling thread.
        /// </summary>
        private static void runOnUIThread(Action action)
        {
            Dispatcher dispatcher = null;
            try
            {
                dispatcher = applicationDispatcher();
            }
            catch (Exception)
            {
                // No WPF runtime in this process.
            }
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(DispatcherPriority.Send, action);
            else
                action();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher applicationDispatcher()
        {
            return Application.Current == null ? null : Application.Current.Dispatcher;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
