/*
 * Holds bank and mandate details for binding: bank name and address, the national account fields,
 * IBAN and BIC, a European VAT number, ids and file names of printed documents, a mandate
 * reference, and the debit authorization flag with its signature date. Every setter stores the
 * value and then raises PropertyChanged with the exact property name, so a view bound to any field
 * refreshes. No setter compares the old and new values, and none checks format. CCloudInvoice
 * keeps an instance as AccountInformation.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace DorsaLix
{
    public class CPaymentInfo : INotifyPropertyChanged
    {
        private string _bankName;
        private string _bankAddress;
        private string _bankCode;
        private string _branchCode;
        private string _accountNumber;
        /// <summary>
        /// The account key is kept as text; nothing here computes or checks it against the bank,
        /// branch or account numbers.
        /// </summary>
        private string _key;
        private string _accountHolder;
        private string _iban;
        private string _bic;
        private string _europeanVAT;
        /// <summary>
        /// The printed documents are each tracked as an id plus a file name, set separately, and
        /// nothing keeps each pair in step.
        /// </summary>
        private string _printedRIBFileId;
        private string _printedRIBFilename;
        private string _rum;
        private string _printedDebitAuthId;
        private string _printedDebitAuthFilename;
        private bool _debitAuth;
        /// <summary>
        /// The signature date is a string, so no parsing, time zone or format rule applies to it
        /// here.
        /// </summary>
        private string _debitAuthSignatureDate;

        /// <summary>
        /// The literal names passed to RaisePropertyChanged must match the property names exactly,
        /// or bound views stop refreshing without any error.
        /// </summary>
        [DataMember]
        public string BankName
        {
            get { return _bankName; }
            set
            {
                _bankName = value;
                RaisePropertyChanged("BankName");
            }
        }

        [DataMember]
        public string BankAddress
        {
            get { return _bankAddress; }
            set
            {
                _bankAddress = value;
                RaisePropertyChanged("BankAddress");
            }
        }

        /// <summary>
        /// The national fields and IBAN are independent, so setting one never fills or changes the
        /// others.
        /// </summary>
        [DataMember]
        public string BankCode
        {
            get { return _bankCode; }
            set
            {
                _bankCode = value;
                RaisePropertyChanged("BankCode");
            }
        }

        [DataMember]
        public string BranchCode
        {
            get { return _branchCode; }
            set
            {
                _branchCode = value;
                RaisePropertyChanged("BranchCode");
            }
        }

        [DataMember]
        public string AccountNumber
        {
            get { return _accountNumber; }
            set
            {
                _accountNumber = value;
                RaisePropertyChanged("AccountNumber");
            }
        }

        [DataMember]
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                RaisePropertyChanged("Key");
            }
        }

        [DataMember]
        public string AccountHolder
        {
            get { return _accountHolder; }
            set
            {
                _accountHolder = value;
                RaisePropertyChanged("AccountHolder");
            }
        }

        /// <summary>
        /// IBAN and BIC are stored verbatim, with no length, format or checksum test.
        /// </summary>
        [DataMember]
        public string IBAN
        {
            get { return _iban; }
            set
            {
                _iban = value;
                RaisePropertyChanged("IBAN");
            }
        }

        [DataMember]
        public string BIC
        {
            get { return _bic; }
            set
            {
                _bic = value;
                RaisePropertyChanged("BIC");
            }
        }

        /// <summary>
        /// The VAT number is free text with no country or format check.
        /// </summary>
        [DataMember]
        public string EuropeanVAT
        {
            get { return _europeanVAT; }
            set
            {
                _europeanVAT = value;
                RaisePropertyChanged("EuropeanVAT");
            }
        }

        [DataMember]
        public string PrintedRIBFileId
        {
            get { return _printedRIBFileId; }
            set
            {
                _printedRIBFileId = value;
                RaisePropertyChanged("PrintedRIBFileId");
            }
        }

        [DataMember]
        public string PrintedRIBFilename
        {
            get { return _printedRIBFilename; }
            set
            {
                _printedRIBFilename = value;
                RaisePropertyChanged("PrintedRIBFilename");
            }
        }

        [DataMember]
        public string RUM
        {
            get { return _rum; }
            set
            {
                _rum = value;
                RaisePropertyChanged("RUM");
            }
        }

        [DataMember]
        public string PrintedDebitAuthId
        {
            get { return _printedDebitAuthId; }
            set
            {
                _printedDebitAuthId = value;
                RaisePropertyChanged("PrintedDebitAuthId");
            }
        }

        [DataMember]
        public string PrintedDebitAuthFilename
        {
            get { return _printedDebitAuthFilename; }
            set
            {
                _printedDebitAuthFilename = value;
                RaisePropertyChanged("PrintedDebitAuthFilename");
            }
        }

        /// <summary>
        /// DebitAuth is independent of DebitAuthSignatureDate: setting the flag neither fills nor
        /// clears the date.
        /// </summary>
        [DataMember]
        public bool DebitAuth
        {
            get { return _debitAuth; }
            set
            {
                _debitAuth = value;
                RaisePropertyChanged("DebitAuth");
            }
        }

        [DataMember]
        public string DebitAuthSignatureDate
        {
            get { return _debitAuthSignatureDate; }
            set
            {
                _debitAuthSignatureDate = value;
                RaisePropertyChanged("DebitAuthSignatureDate");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event before the null test so that a listener removed on another thread
        /// cannot null it between check and call. Being protected, the helper also lets subclasses
        /// raise notifications.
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
