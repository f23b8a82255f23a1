/*
 * Holds a company's data for view binding: identity, offer, payment, users, invoices, domains,
 * server, state, creation time and API keys. Most setters store the value and then raise
 * PropertyChanged with the property's own name, so bound views refresh. CreateOn and ApiKey raise
 * nothing. The collections are ObservableCollection, so adding or removing items is reported by
 * the collection itself, while replacing a whole collection goes through its setter.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using TWS_Constants;

namespace DorsaLix
{
    public class CCompanyInfos : INotifyPropertyChanged
    {
        private string _guid;
        private string _name;        
        private string _offer;
        private CCloudPayment _payment;
        private ObservableCollection<CCloudTwsUser> _users;
        private ObservableCollection<CCloudInvoice> _invoices;
        private ObservableCollection<CDomainInfos> _domains;
        private bool _canEdit;
        private string _server;
        private ECloudState _state;
        private DateTime _createOn;
        /// <summary>
        /// ApiKey has no DataMember mark, and its setter raises no change notification.
        /// </summary>
        private CApiKey[] _apiKey;
        public CApiKey[] ApiKey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }
        /// <summary>
        /// Each notifying setter passes its property name as a literal string, so renaming a
        /// property without renaming the string silently stops bound views from refreshing.
        /// </summary>
        [DataMember]
        public bool CanEdit
        {
            get { return _canEdit; }
            set{
                _canEdit = value;
                RaisePropertyChanged("CanEdit");
            }
        }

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

        [DataMember]
        public string Offer
        {
            get { return _offer; }
            set
            {
                _offer = value;
                RaisePropertyChanged("Offer");
            }
        }

        [DataMember]
        public CCloudPayment Payment
        {
            get { return _payment; }
            set
            {
                _payment = value;
                RaisePropertyChanged("Payment");
            }
        }

        [DataMember]
        public ObservableCollection<CCloudTwsUser> Users
        {
            get { return _users; }
            set { _users = value; RaisePropertyChanged("Users"); }
        }

        [DataMember]
        public ObservableCollection<CCloudInvoice> Invoices
        {
            get { return _invoices; }
            set { _invoices = value; RaisePropertyChanged("Invoices"); }
        }

        [DataMember]
        public ObservableCollection<CDomainInfos> Domains
        {
            get { return _domains; }
            set { _domains = value; RaisePropertyChanged("Domains"); }
        }

        [DataMember]
        public string Server
        {
            get { return _server; }
            set { _server = value; RaisePropertyChanged("Server"); }
        }

        [DataMember]
        public ECloudState State
        {
            get { return _state; }
            set { _state = value; RaisePropertyChanged("State"); }
        }

        [DataMember]
        public DateTime CreateOn
        {
            // The getter converts to local time while the setter stores the value as given. A UTC
            // 10:00 therefore reads back as 12:00 on a UTC+2 machine, an Unspecified kind is
            // treated as UTC, and a Local value comes back unchanged; no notification is raised.
            get { return _createOn.ToLocalTime(); }
            set { _createOn = value;}
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is copied to a local first, so a handler removed on another thread between the
        /// null test and the call cannot turn into a null invocation.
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
