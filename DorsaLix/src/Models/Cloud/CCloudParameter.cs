using System;
using System.Runtime.Serialization;


using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix.Models.Cloud
{
    /// <summary>
    /// Stored in the DB_EDITION database. Extra fields found in stored documents are ignored when
    /// loading.
    /// </summary>
    [DataContract]
    [BsonIgnoreExtraElements]
    [CTargetDatabase(EDorsaLix.DB_EDITION)]
    public class CCloudParameter
    {
        // IMPORTANT : TargetDatabase stands for the physical database where the document must be written !!! NOT THE LOGICAL DESTINATION

        [DataMember]
        public string Guid { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public string DefaultValue { get; set; }
        [DataMember]
        public string AppShortName { get; set; }
        [DataMember]
        public string Category { get; set; }
        [DataMember]
        public string Type { get; set; }

    }
}
