/*
 * Keeps one-off charge data as change-notifying properties, so bound views and data contract
 * serialization both work from the same fields. Price and Quantity store nothing of their own:
 * each read computes them from the quantity range, the unit price and the deduction. Because of
 * this, every setter that feeds them raises "Price" and, for the range bounds, also "Quantity".
 * Views then recompute the derived values without those properties ever being assigned.
 * RaisePropertyChanged is the single path by which every notifying setter reaches subscribers.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// One-off charge over a quantity range, optionally permanent.
    /// </summary>
    public class CPonctualTransaction : INotifyPropertyChanged
    {
        private string _designation;
        private string _summary;
        private double _realPrice;
        private double _deduction;
        private DateTime _invoiceDate;
        private bool permanent;
        private int _quantityMin;
        private int _quantityMax;
        private bool _done;
        private bool _associateProducts;
        private EProducts _product;
        private string _companyGuid;

        [DataMember]
        public string Designation
        {
            get { return _designation; }
            set
            {
                _designation = value;
                RaisePropertyChanged("Designation");
            }
        }

        [DataMember]
        public string Summary
        {
            get { return _summary;}
            set
            {
                _summary = value;
                RaisePropertyChanged("Summary");
            }
        }

        [DataMember]
        public double RealPrice
        {
            get { return _realPrice; }
            set 
            { 
                // Raising "Price" after the new value is stored lets listeners reading Price see
                // the updated total: RealPrice 20, deduction 0, quantity 2 reads back 40.
                _realPrice = value;

                RaisePropertyChanged("RealPrice");
                RaisePropertyChanged("Price");
            }
        }

        /// <summary>
        /// Not stored or serialized. Total = Quantity * RealPrice * (1 - Deduction), with no floor:
        /// 10 each, deduction 0.1, quantity 3 gives 27.
        /// </summary>
        [IgnoreDataMember]
        [BsonIgnore]
        public double Price        
        {
            // Deduction works as a fraction of the unit price: 0.25 takes a quarter off and 1
            // makes the total zero. A range with QuantityMax below QuantityMin makes Quantity zero
            // or negative, so Price is then zero or negative too.
            get { return Quantity * (_realPrice * (1 - Deduction)); }
            // Setting Price writes RealPrice directly, without notification.
            set { _realPrice = value; }
        }

        [DataMember]
        public double Deduction
        {
            get { return _deduction; }
            set
            {
                // Deduction, unlike the range bounds, does not change Quantity, so only
                // "Deduction" and "Price" are raised.
                _deduction = value;

                RaisePropertyChanged("Deduction");
                RaisePropertyChanged("Price");
            }
        }

        [DataMember]
        public DateTime InvoiceDate
        {
            get { return _invoiceDate; }
            set
            {
                _invoiceDate = value;
                RaisePropertyChanged("InvoiceDate");
            }
        }

        [DataMember]
        public bool Permanent
        {
            get { return permanent; }
            set
            {
                permanent = value;
                RaisePropertyChanged("Permanent");
            }
        }
        
        [DataMember]
        public int QuantityMin
        {
            get { return _quantityMin; }
            // QuantityMin and QuantityMax also raise "Price" and "Quantity", which both depend on
            // the range.
            set
            {
                _quantityMin = value;
                RaisePropertyChanged("QuantityMin");
                RaisePropertyChanged("Price");
                RaisePropertyChanged("Quantity");
            }
        }

        [DataMember]
        public int QuantityMax
        {
            get { return _quantityMax; }
            set
            {
                // The stored bound is assigned before the notifications, so handlers reading
                // Quantity get the new count, e.g. bounds 1 and 5 give 5.
                _quantityMax = value;
                RaisePropertyChanged("QuantityMax");
                RaisePropertyChanged("Price");
                RaisePropertyChanged("Quantity");
            }
        }

        /// <summary>
        /// Inclusive count QuantityMax - QuantityMin + 1: 2 to 4 gives 3; equal bounds give 1, and
        /// Max below Min gives zero or less. The empty setter lets deserialization assign it
        /// without effect.
        /// </summary>
        [DataMember]
        public int Quantity
        {
            get { return _quantityMax-_quantityMin+1; }
            set { }
        }

        [DataMember]
        public bool Done
        {
            get { return _done; }
            set 
            { 
                _done = value;
                RaisePropertyChanged("Done");
            }
        }

        [DataMember]
        public bool AssociateProducts
        {
            get { return _associateProducts; }
            set 
            { 
                _associateProducts = value;
                RaisePropertyChanged("AssociateProducts");
            }
        }

        [DataMember]
        public EProducts Product
        {
            get { return _product; }
            set
            {
                _product = value;
                RaisePropertyChanged("Product");
            }
        }

        /// <summary>
        /// Not a DataMember, so it is left out of data contract serialization.
        /// </summary>
        public string CompanyGuid
        {
            get { return _companyGuid; }
            set
            {
                _companyGuid = value;
                RaisePropertyChanged("CompanyGuid");
            }
        }

        /// <summary>
        /// Every setter raises this event except those of Price and Quantity: Quantity's setter
        /// does nothing and Price's writes the field silently.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected, so derived types can notify for their own properties. Copying the handler to
        /// a local first keeps the null check and the call on the same delegate, even if a
        /// subscriber detaches in between.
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
