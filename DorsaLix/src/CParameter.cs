using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A parameter of an application, for everybody or for one owner (user or domain).
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CParameter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string AppShortName { get; set; }

        [DataMember]
        public string OwnerGuid { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
