/*
 * Links a cloud domain's guid to the CompanyGuid of its company. CGuidGenerator fills in the guid
 * when a domain with an empty Guid is saved.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A cloud domain of a company.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCloudDomain
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string CompanyGuid { get; set; }
    }
}
