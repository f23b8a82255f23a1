/*
 * Describes an invoice stored in the main database and exchanged as a data contract. It carries an
 * integer id, its owner, payment state and dates, billing contact, bank details, per-company
 * detail lines, and the net price with its tax rate. The tax-inclusive total is computed from
 * those two on every read, and it is still written out as a database element.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.DORSALIX)]
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCloudInvoice
    {
        /// <summary>
        /// The integer id comes from CIntIdGenerator typed on this class when an inserted record
        /// has none.
        /// </summary>
        [BsonId(IdGenerator = typeof(CIntIdGenerator<CCloudInvoice>))]
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string InvoiceNumber { get; set; }
        [DataMember]
        public string OwnerGuid { get; set; }
        
        /// <summary>
        /// A newly constructed invoice starts as paid until something sets Paid to false.
        /// </summary>
        private bool _paid = true;
        [DataMember]
        public bool Paid
        {
            get { return _paid; }
            set
            {   _paid = value;  }
        }
        [DataMember]
        public DateTime PaidDate { get; set; }
        [DataMember]
        public DateTime SamplingDate { get; set; }
        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public CPaymentContact ContactBilling { get; set; }
        [DataMember]
        public CPaymentInfo AccountInformation { get; set; }
        [DataMember]
        public string PrintedInvoiceId { get; set; }
        [DataMember]
        public string PrintedInvoiceFilename { get; set; }
        [DataMember]
        public double TotalPrice { get; set; }
        /// <summary>
        /// TVA is used as a fraction of the net price, so 0.2 stands for 20 %.
        /// </summary>
        [DataMember]
        public double TVA { get; set; }
        /// <summary>
        /// Example: TotalPrice 100 and TVA 0.2 give 100 + 100 × 0.2 = 120, rounded to two decimals;
        /// with no setter, the value always follows the two fields it is built from.
        /// </summary>
        [DataMember]
        [BsonElement]
        public double TotalPriceTTC { get { return Math.Round(TotalPrice + TotalPrice * TVA, 2); } }
        [DataMember]
        public List<CInvoiceDetail> Details { get; set; }
        /// <summary>
        /// Culture starts as "fr-fr" on a new instance unless it is set.
        /// </summary>
        private string _culture = "fr-fr";
        [DataMember]
        public string Culture
        {
            get { return _culture; }
            set { _culture = value; }
        }

        [DataMember]
        public string Currency { get; set; }

    }
}
