/*
 * Stores the link from one domain to its PBX as a MongoDB document that is also carried by data
 * contract. Stored fields that this class does not declare are skipped when a document is read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// The link of a domain to its PBX.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CPbxLink
    {
        /// <summary>
        /// This is the document id, and CGuidGenerator is the id generator that the MongoDB driver
        /// uses for it.
        /// </summary>
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string DomainGuid { get; set; }

        [DataMember]
        public EPbxType PbxType { get; set; }

        [DataMember]
        public string Ip { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public int Capacity { get; set; }
    }
}
