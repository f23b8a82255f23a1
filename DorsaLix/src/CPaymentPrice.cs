/*
 * Holds a product's price for binding as a real price plus a deduction rate. The net Price is
 * derived from them rather than stored. Setting RealPrice or Deduction raises notifications for
 * itself and for Price, so views bound to the net amount refresh too.
 */
using MongoDB.Bson.Serialization.Attributes;
using System.ComponentModel;
using System.Runtime.Serialization;
using TWS_Constants;

namespace DorsaLix
{
    public class CPaymentPrice : INotifyPropertyChanged
    {
        private EProducts _product;
        private string _designation;
        private double _realPrice;
        private double _deduction;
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
        public double RealPrice
        {
            get { return _realPrice; }
            set
            {
                _realPrice = value;
                RaisePropertyChanged("RealPrice");
                RaisePropertyChanged("Price");
            }
        }
        /// <summary>
        /// Price is kept out of both the data contract and the database because it is rebuilt from
        /// the two stored fields.
        /// </summary>
        [IgnoreDataMember]
        [BsonIgnore]
        public double Price
        {
            get
            {
                // Deduction works as a fraction: RealPrice 50 with Deduction 0.2 gives 50 × 0.8 =
                // 40, while Deduction 1.5 would give −25, which is clamped to 0.
                double _price = _realPrice * (1 - Deduction);
                return _price < 0 ? 0 : _price;
            }
            // Setting Price writes the real price directly and raises nothing, and the deduction
            // then applies on read: setting 40 with Deduction 0.2 reads back 32.
            set { _realPrice = value; }
        }

        [DataMember]
        public double Deduction
        {
            get { return _deduction; }
            set 
            { 
                _deduction = value;
                RaisePropertyChanged("Deduction");
                RaisePropertyChanged("Price");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
