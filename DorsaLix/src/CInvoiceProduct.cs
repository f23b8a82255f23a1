/*
 * Describes one billed product line: product kind, designation, date, quantity, price, deduction,
 * a softphone flag and free text. Every member is stored exactly as set.
 */
using System;
using TWS_Constants;
using System.Runtime.Serialization;

namespace DorsaLix
{
    public class CInvoiceProduct
    {
        EProducts _product;
        [DataMember]
        public EProducts Product
        {
            get { return _product; }
            set { _product = value; }
        }
        [DataMember]
        public string Designation { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public int Quantity { get; set; }
        [DataMember]
        public double Price { get; set; }
        /// <summary>
        /// Deduction is kept as given, and nothing in this class applies it to Price or Quantity.
        /// </summary>
        [DataMember]
        public double Deduction { get; set; }
        [DataMember]
        public bool isSoftphone { get; set; }
        [DataMember]
        public string FurtherInformation { get; set; }
    }
}
