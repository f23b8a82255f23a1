/*
 * Contract for the contact manager's controller. For binding, it exposes the lists manager, the
 * contact view shown for ListGuidFilter and the selected contact and list. It also exposes a
 * separate EditingContact together with the lists that do and do not hold it, and commands for
 * refresh and list display. Lists are addressed by their guid string, except SetPublicList and
 * AddPublicContactsList, which take the bindable list itself.
 */
using System.Collections.ObjectModel;
using Telvirex.TWS.GenericClass;
using TWS_Models;
using TWS_Models.Contact;
using TWS_Models.Utils;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// The user's contact lists, their contacts and the contact editor.
    /// </summary>
    public interface IContactsControllerV4
    {
        CContactsListsManager MyLists { get; }
        ObservableCollection<CContactExt> ContactListView { get; }
        string ListGuidFilter { get; set; }
        CContactExt SelectedContact { get; set; }
        CContactsListBindable MySelectedListInManagerView { get; set; }

        CContactExt EditingContact { get; }
        ObservableCollection<CContactsListBindable> ListWithEditingContact { get; }
        ObservableCollection<CContactsListBindable> ListWithoutEditingContact { get; }
        bool CanAddEditingContactInAList { get; }

        DelegateCommand Command_UpdateGlobalPresence { get; }
        DelegateCommand Command_Refresh { get; }
        DelegateCommand Command_ShowMyContactsList { get; }
        DelegateCommand Command_ShowPublicContactsList { get; }

        /// <summary>
        /// Takes the same CGenericUser[] as ISearchController.SetCanTransfert, so one user array
        /// from a call can be handed to both controllers.
        /// </summary>
        void SetCanTransfert(CGenericUser[] users);
        CContactExt GetPersonByPersonGuid(string personGuid);
        void SearchContacts(string text);
        void RefreshGlobalPresence();

        void RenameList(string listGuid, string name);
        /// <summary>
        /// n is passed through as it stands; this contract gives it no meaning.
        /// </summary>
        void CreateContactsList(string name, int n, bool isPublic);
        void SetPublicList(CContactsListBindable list, bool isPublic);
        void AddPublicContactsList(CContactsListBindable publicList);
        void DeleteContactsList(string listGuid);
        void DeleteContactFromContactList(string listGuid, CContactExt contact);

        void CreateContact(string listGuid);
        void UpdateContactsListsOfEditingContact();
        void SaveEditingContact();
        void CancelEditingContact();
    }
}
