/*
 * Holds a domain's guid and name for binding. Each setter stores the value and then raises
 * PropertyChanged with the property's name, even when the new value equals the old one.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace DorsaLix
{
    public class CDomainInfos : INotifyPropertyChanged
    {
        private string _guid;
        private string _name;

        [DataMember]
        public string Guid
        {
            get { return _guid; }
            set 
            { 
                _guid = value;
                RaisePropertyChanged("Guid");
            }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate before testing it for null, so a concurrent unsubscribe cannot leave
        /// a null handler to invoke.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
