/*
 * Describes a server record in the main database. Because it inherits CPaymentContact, every
 * contact field is stored in the same document next to the server's name, protocol, address,
 * billing server, last sign of life and file key id.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Runtime.Serialization;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.DORSALIX)]
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCloudServer : CPaymentContact
    {
        /// <summary>
        /// String id filled by CGuidGenerator when a record is inserted without one.
        /// </summary>
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string Protocol { get; set; }
        [DataMember]
        public string ServerIP { get; set; }
        [DataMember]
        public string BillingServer { get; set; }
        [DataMember]
        public DateTime LastSignOfLife { get; set; }
        [DataMember]
        public string FileKeyId { get; set; }
    }
}
