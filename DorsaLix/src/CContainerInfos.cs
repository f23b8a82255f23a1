/*
 * Holds the data for one container for view binding: identity, server, payment, the companies it
 * nests, invoices, creation time, last session and admin users. It also carries a Completed flag
 * that is kept out of the data contract. Setters raise PropertyChanged with the member's name,
 * except CreateOn, LastSession and AdminUsers, which only store the value. Each nested
 * CCompanyInfos keeps its own invoice collection next to the container's.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using DorsaLix.Cloud;

namespace DorsaLix
{
    public class CContainerInfos : INotifyPropertyChanged 
    {
        private string _guid;
        private string _name;
        private ObservableCollection<CCompanyInfos> _companies;
        private CCloudPayment _payment;
        private ObservableCollection<CCloudInvoice> _invoices;
        private string _server;
        private DateTime _createOn;
        private bool _completed;
        private CCloudSession _lastSession;
        private CCloudUser[] _adminUsers;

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
        public string Server
        {
            get { return _server; }
            set
            {
                _server = value;
                RaisePropertyChanged("Server");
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
                // A second notification under the name IsPayment is raised, so anything bound to
                // that name refreshes whenever Payment is replaced.
                RaisePropertyChanged("IsPayment");
            }
        }

        [DataMember]
        public ObservableCollection<CCompanyInfos> Companies
        {
            get { return _companies; }
            set { _companies = value; RaisePropertyChanged("Companies"); }
        }

        [DataMember]
        public ObservableCollection<CCloudInvoice> Invoices
        {
            get { return _invoices; }
            set { _invoices = value; RaisePropertyChanged("Invoices"); }
        }

        [DataMember]
        public DateTime CreateOn
        {
            // Read back in local time and stored as set: a UTC 08:00 reads as 09:00 on a UTC+1
            // machine. Setting it raises no notification.
            get { return _createOn.ToLocalTime(); }
            set { _createOn = value;}
        }

        /// <summary>
        /// LastSession and AdminUsers raise no notification, so a bound view does not see a
        /// replacement until something else refreshes it.
        /// </summary>
        [DataMember]
        public CCloudSession LastSession
        {
            get { return _lastSession; }
            set { _lastSession = value; }
        }

        [DataMember]
        public CCloudUser[] AdminUsers
        {
            get { return _adminUsers; }
            set { _adminUsers = value; }
        }

        /// <summary>
        /// Completed is left out of the data contract but still notifies bound views when it
        /// changes.
        /// </summary>
        [IgnoreDataMember]
        public bool Completed
        {
            get { return _completed; }
            set { _completed = value; RaisePropertyChanged("Completed"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied before the null test, so a concurrent unsubscribe cannot leave a
        /// null handler to call.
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
