/*
 * Holds a named list of contacts, tied to its owner by OwnerGuid, with the owner's first and last
 * names kept as strings in the same document. It is stored in the CContactsList collection, and
 * CGuidGenerator fills in Guid on save when it is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A list of contacts of its owner.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CContactsList : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only the event declared in this class, copying the delegate to a local first so
        /// an unsubscribe in between cannot cause a null invoke.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private string _guid;
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; RaisePropertyChanged("Guid"); }
        }

        private string _ownerGuid;
        [DataMember]
        public string OwnerGuid
        {
            get { return _ownerGuid; }
            set { _ownerGuid = value; RaisePropertyChanged("OwnerGuid"); }
        }

        /// <summary>
        /// OwnerFirstname and OwnerLastname are independent strings. Nothing here reads them from
        /// the owner's contact or updates them when that contact changes.
        /// </summary>
        private string _ownerFirstname;
        [DataMember]
        public string OwnerFirstname
        {
            get { return _ownerFirstname; }
            set { _ownerFirstname = value; RaisePropertyChanged("OwnerFirstname"); }
        }

        private string _ownerLastname;
        [DataMember]
        public string OwnerLastname
        {
            get { return _ownerLastname; }
            set { _ownerLastname = value; RaisePropertyChanged("OwnerLastname"); }
        }

        private string _name;
        [DataMember]
        public string Name
        {
            get { return _name; }
            // Every setter raises even when the value is unchanged, so reassigning the same name
            // still notifies bindings.
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        private string _publicIdentifier;
        [DataMember]
        public string PublicIdentifier
        {
            get { return _publicIdentifier; }
            set { _publicIdentifier = value; RaisePropertyChanged("PublicIdentifier"); }
        }
    }
}
