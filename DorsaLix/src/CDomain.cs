/*
 * Names a TWS domain and links it to its company through CompanyGuid. CGuidGenerator fills in Guid
 * when a domain with an empty Guid is saved, and unknown stored fields are skipped on read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A TWS domain of a company.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CDomain
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CompanyGuid { get; set; }
    }
}
