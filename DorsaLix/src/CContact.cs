/*
 * Models a person, either a directory contact or a TWS user, as one stored document that is also
 * bindable. Each setter stores its value and then passes the property name to
 * RaisePropertyChanged, which notifies every PropertyChanged declared along the runtime type's
 * chain. CGuidGenerator fills in Guid on save when it is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A person: directory contact or TWS user (IsUser).
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CContact : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        /// <summary>
        /// A field-like event keeps its delegate in a private instance field of the same name, and
        /// RaisePropertyChanged finds that field by name. This event must therefore stay field-like
        /// and keep the name PropertyChanged, or it is never raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies the subscribers of this class's event and of the PropertyChanged event that a
        /// derived class declares again (CContactExt), to which its bindings subscribe.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            // The walk starts at the runtime type, so a derived class is visited first, then
            // climbs BaseType until it passes object. For a plain CContact it visits CContact and
            // then object.
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                // DeclaredOnly limits the lookup to the field declared at this level, so a derived
                // class's own PropertyChanged and this class's are found as two separate fields.
                // The object level has no such field and yields null.
                FieldInfo field = type.GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                // The delegate is read into a local once per level, so an unsubscribe in between
                // cannot cause a null invoke. With one subscriber at each of two levels, two calls
                // are made, each with its own event args.
                PropertyChangedEventHandler handler = field?.GetValue(this) as PropertyChangedEventHandler;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private string _guid;
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid
        {
            get { return _guid; }
            // Like every setter here, this raises PropertyChanged even when the new value equals
            // the old one.
            set { _guid = value; RaisePropertyChanged("Guid"); }
        }

        private string _personGuid;
        [DataMember]
        public string PersonGuid
        {
            get { return _personGuid; }
            set { _personGuid = value; RaisePropertyChanged("PersonGuid"); }
        }

        private string _domainGuid;
        [DataMember]
        public string DomainGuid
        {
            get { return _domainGuid; }
            set { _domainGuid = value; RaisePropertyChanged("DomainGuid"); }
        }

        private bool _isUser;
        [DataMember]
        public bool IsUser
        {
            get { return _isUser; }
            set { _isUser = value; RaisePropertyChanged("IsUser"); }
        }

        private bool _isNew;
        [DataMember]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; RaisePropertyChanged("IsNew"); }
        }

        private string _firstname;
        [DataMember]
        public string Firstname
        {
            get { return _firstname; }
            set { _firstname = value; RaisePropertyChanged("Firstname"); }
        }

        private string _lastname;
        [DataMember]
        public string Lastname
        {
            get { return _lastname; }
            set { _lastname = value; RaisePropertyChanged("Lastname"); }
        }

        private string _company;
        [DataMember]
        public string Company
        {
            get { return _company; }
            set { _company = value; RaisePropertyChanged("Company"); }
        }

        private string _picture;
        [DataMember]
        public string Picture
        {
            get { return _picture; }
            set { _picture = value; RaisePropertyChanged("Picture"); }
        }

        /// <summary>
        /// No code in this class sets CreatedOn or UpdatedOn, so the caller must.
        /// </summary>
        private DateTime _createdOn;
        [DataMember]
        public DateTime CreatedOn
        {
            get { return _createdOn; }
            set { _createdOn = value; RaisePropertyChanged("CreatedOn"); }
        }

        private DateTime _updatedOn;
        [DataMember]
        public DateTime UpdatedOn
        {
            get { return _updatedOn; }
            set { _updatedOn = value; RaisePropertyChanged("UpdatedOn"); }
        }

        /// <summary>
        /// Assigning a new list raises PropertyChanged. Adding to or removing from the current list
        /// does not, because List&lt;T&gt; sends no notifications. The same holds for every list
        /// property here.
        /// </summary>
        private List<CContactInfo> _addresses;
        [DataMember]
        public List<CContactInfo> Addresses
        {
            get { return _addresses; }
            set { _addresses = value; RaisePropertyChanged("Addresses"); }
        }

        private List<CContactInfo> _urls;
        [DataMember]
        public List<CContactInfo> Urls
        {
            get { return _urls; }
            set { _urls = value; RaisePropertyChanged("Urls"); }
        }

        private List<CContactInfo> _externalUserInfos;
        [DataMember]
        public List<CContactInfo> ExternalUserInfos
        {
            get { return _externalUserInfos; }
            set { _externalUserInfos = value; RaisePropertyChanged("ExternalUserInfos"); }
        }

        private List<CDevice> _devices;
        [DataMember]
        public List<CDevice> Devices
        {
            get { return _devices; }
            set { _devices = value; RaisePropertyChanged("Devices"); }
        }

        /// <summary>
        /// Changing a property of the CMergedInfos object itself raises nothing on this contact;
        /// only replacing the whole object does. The same applies to DirectoryInfos.
        /// </summary>
        private CMergedInfos _mergedInfos;
        [DataMember]
        public CMergedInfos MergedInfos
        {
            get { return _mergedInfos; }
            set { _mergedInfos = value; RaisePropertyChanged("MergedInfos"); }
        }

        private List<CContactInfo> _emails;
        [DataMember]
        public List<CContactInfo> Emails
        {
            get { return _emails; }
            set { _emails = value; RaisePropertyChanged("Emails"); }
        }

        private List<CContactInfo> _phones;
        [DataMember]
        public List<CContactInfo> Phones
        {
            get { return _phones; }
            set { _phones = value; RaisePropertyChanged("Phones"); }
        }

        private List<CContactInfo> _customs;
        [DataMember]
        public List<CContactInfo> Customs
        {
            get { return _customs; }
            set { _customs = value; RaisePropertyChanged("Customs"); }
        }

        private List<CPresenceInfo> _presences;
        [DataMember]
        public List<CPresenceInfo> Presences
        {
            get { return _presences; }
            set { _presences = value; RaisePropertyChanged("Presences"); }
        }

        private CUserInfos _userInfos;
        [DataMember]
        public CUserInfos UserInfos
        {
            get { return _userInfos; }
            set { _userInfos = value; RaisePropertyChanged("UserInfos"); }
        }

        private CDirectoryInfos _directoryInfos;
        [DataMember]
        public CDirectoryInfos DirectoryInfos
        {
            get { return _directoryInfos; }
            set { _directoryInfos = value; RaisePropertyChanged("DirectoryInfos"); }
        }

        private CPersonalInfos _personalInfos;
        [DataMember]
        public CPersonalInfos PersonalInfos
        {
            get { return _personalInfos; }
            set { _personalInfos = value; RaisePropertyChanged("PersonalInfos"); }
        }
    }
}
