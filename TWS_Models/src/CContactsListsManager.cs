/*
 * Keeps the user's contact lists in a bindable collection, so adding or removing a list notifies
 * bound views, and can build a Guid-to-name index of them. Each list computes its display name and
 * its ownership on every read, from the public identifier, the owner fields and the signed-in
 * user's profile. Each list also holds an observable view of its contacts. Its setters and contact
 * edits raise property-change notices so that bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using WPFLocalizeExtension.Engine;
using DorsaLix;
using TWS_Models.Contact;
using Newtonsoft.Json;

namespace TWS_Models
{
    public class CContactsListsManager : ObservableCollection<CContactsListBindable>, INotifyPropertyChanged
    {
        public CContactsListsManager()
        {
            PropertyChanged += CContactsListsManager_PropertyChanged;
        }

        void CContactsListsManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Maps each list's Guid to its Name, in collection order. If two lists share a Guid,
        /// Dictionary.Add throws. The exception is logged and null is returned instead of a partial
        /// map, so callers must handle null.
        /// </summary>
        public Dictionary<string, string> GetIndexContactList()
        {
            try
            {
                var dicReturn = new Dictionary<string, string>();
                foreach (CContactsListBindable contactsList in this)
                {
                    dicReturn.Add(contactsList.Guid, contactsList.Name);
                }
                return dicReturn;
            }
            catch (Exception ex)
            {
                TWS_Logger.CLogger.Error(ex);
                return null;
            }
        }
    }

    public class CContactsListBindable : CContactsList, INotifyPropertyChanged
    {
        private ObservableCollection<CContactExt> contactsView = new ObservableCollection<CContactExt>();
        private bool _isTwsDirectory;

        public CContactsListBindable()
        {
            // The manager's rows show ListName_OwnerName: a new Name changes it too.
            PropertyChanged += (sender, e) => { if (e.PropertyName == "Name") RaisePropertyChanged("ListName_OwnerName"); };
        }

        /// <summary>
        /// La liste a le nom usuel retourné depuis le serveur, associé au propriétaire en paramètre.
        /// </summary>
        public string ListName_OwnerName
        {
            get
            {
                // An owned list shows its bare Name. For any other list, the owner's names go in
                // parentheses, last name first, and each part only when it is non-empty. For
                // example, Name "Team" with last "L" and first "F" gives "Team (L F)", and with
                // only "F" it gives "Team (F)".
                if (IsOwner)
                {
                    return Name;
                }
                else
                {
                    if (!string.IsNullOrEmpty(OwnerLastname))
                    {
                        if (!string.IsNullOrEmpty(OwnerFirstname))
                        {
                            return Name + " (" + OwnerLastname + " " + OwnerFirstname + ")";
                        }
                        else
                        {
                            return Name + " (" + OwnerLastname + ")";
                        }
                    }
                    else if (!string.IsNullOrEmpty(OwnerFirstname))
                    {
                        return Name + " (" + OwnerFirstname + ")";
                    }
                    else
                    {
                        // With no owner name at all, the localized "Unknown" resource is
                        // lowercased and placed in the parentheses.
                        return Name + " (" + LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "Unknown", LocalizeDictionary.Instance.Culture).ToLower() + ")";
                    }
                }
            }
        }

        //il y a une adresse pulique
        public bool IsPublic
        {
            get { return !String.IsNullOrEmpty(PublicIdentifier); }
             set
            {
                // Making a list public reuses its own Guid as the public identifier, which is the
                // equality IsOwner later checks. Clearing sets the identifier to null, so IsPublic
                // reads false again.
                if (value)
                {
                    PublicIdentifier = Guid;
                }
                else
                    PublicIdentifier = null;
                RaisePropertyChanged("IsPublic");
            }
        }

        public bool IsOwner
        {
            get
            {
                // A list without a public identifier counts as owned. A public list is owned only
                // when its owner is the signed-in user and its public identifier equals its Guid.
                // Reading the user's Guid may make CDataUtils fetch the profile from the server.
                if (!IsPublic)
                    return true;

                if (OwnerGuid == CDataUtils.UserProfile.User.Guid
                    && Guid == PublicIdentifier)
                    return true;

                else
                    return false;
            }
        }
        
        public ObservableCollection<CContactExt> ContactsView
        {
            get { return contactsView; }
            set
            {
                // Assigning the same collection instance raises no notice.
                if (value == contactsView) return;
                contactsView = value;
                RaisePropertyChanged("ContactsView");
            }
        }

        public void RemoveContact(CContactExt contactExt)
        {
            // The notice is raised even when nothing changed, as with a null or absent contact.
            if (contactExt != null)
                contactsView.Remove(contactExt);
            RaisePropertyChanged("ContactsView");
        }

        public void AddContact(CContactExt contactExt)
        {
            if (contactExt != null)
                contactsView.Add(contactExt);
            RaisePropertyChanged("ContactsView");
        }

        public void RenameList(string newName)
        {

        }

        public bool IsTwsDirectory 
        {
            get
            {
                return _isTwsDirectory;
            }
            set
            {
                // Raises a notice on every set, even when the value is unchanged.
                _isTwsDirectory = value;
                RaisePropertyChanged("IsTwsDirectory");
            }
        } 

    }
}
