/*
 * Holds one detail of a contact and is embedded in the lists of CContact. It has no id and no
 * BsonIgnoreExtraElements, so under the driver's defaults an unknown stored field makes reading
 * fail.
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
    /// One detail of a contact (phone, e-mail, custom field).
    /// </summary>
    [DataContract]
    public class CContactInfo : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Unlike CContact, this raises only the event declared in this class. It copies the
        /// delegate to a local first, so an unsubscribe between the check and the call cannot cause
        /// a null invoke.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private EContactInfoType _type;
        [DataMember]
        public EContactInfoType Type
        {
            get { return _type; }
            // Each setter raises PropertyChanged after storing, even when the value is unchanged.
            // A subscriber sees the new value when it reads the property inside its handler.
            set { _type = value; RaisePropertyChanged("Type"); }
        }

        private string _key;
        [DataMember]
        public string Key
        {
            get { return _key; }
            set { _key = value; RaisePropertyChanged("Key"); }
        }

        private string _label;
        [DataMember]
        public string Label
        {
            get { return _label; }
            set { _label = value; RaisePropertyChanged("Label"); }
        }

        private string _value;
        [DataMember]
        public string Value
        {
            get { return _value; }
            set { _value = value; RaisePropertyChanged("Value"); }
        }

        private string _rawValue;
        [DataMember]
        public string RawValue
        {
            get { return _rawValue; }
            set { _rawValue = value; RaisePropertyChanged("RawValue"); }
        }

        private string _redList;
        [DataMember]
        public string RedList
        {
            get { return _redList; }
            set { _redList = value; RaisePropertyChanged("RedList"); }
        }
    }
}
