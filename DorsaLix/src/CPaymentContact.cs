/*
 * Describes a billing contact as optional strings for name, company, postal address, phone and
 * email. CCloudServer inherits these members, so they are stored in the same record as a server's
 * own fields.
 */
using MongoDB.Bson.Serialization.Attributes;
using System.Runtime.Serialization;

namespace DorsaLix
{
    [DataContract]
    public class CPaymentContact
    {
        [DataMember]
        public string Gender { get; set; }
        [DataMember]
        public string Company { get; set; }
        [DataMember]
        public string Lastname { get; set; }
        [DataMember]
        public string Firstname { get; set; }
        [DataMember]
        public string Address1 { get; set; }
        [DataMember]
        public string Address2 { get; set; }
        [DataMember]
        public string ZipCode { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string Country { get; set; }
        [DataMember]
        public string Phone { get; set; }
        [DataMember]
        public string Email { get; set; }
    }
}
