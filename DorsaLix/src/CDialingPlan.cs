/*
 * Holds a domain's dialing rules, tied to the domain only through DomainGuid; it has no generated
 * id. The prefixes are strings, so leading zeros are kept.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// The dialing plan of a domain.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CDialingPlan
    {
        [DataMember]
        public string DomainGuid { get; set; }

        [DataMember]
        public int InternalLength { get; set; }

        [DataMember]
        public string ExternalPrefix { get; set; }

        [DataMember]
        public string InternationalPrefix { get; set; }
    }
}
