/*
 * Groups one company's billed products within an invoice, naming the company by guid and name and
 * recording the offer it was billed under.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using TWS_Constants;

namespace DorsaLix
{
    public class CInvoiceDetail
    {
        [DataMember]
        public string CompanyGuid { get; set; }
        [DataMember]
        public string CompanyName { get; set; }
        [DataMember]
        public List<CInvoiceProduct> Products { get; set; }
        [DataMember]
        public string Offer { get; set; }
    }
}
