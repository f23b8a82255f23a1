using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix.Cloud
{
    /// <summary>
    /// Stored in DB_CORE, with ids made by CGuidGenerator.
    /// </summary>
    [DataContract]
    [BsonIgnoreExtraElements]
    [CTargetDatabase(EDorsaLix.DB_CORE)]
    public class CCloudUser
    {
        // IMPORTANT : TargetDatabase stands for the physical database where the document must be written !!! NOT THE LOGICAL DESTINATION

        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid;

        /// <summary>
        /// The contact field has no DataMember, so it is not part of the data contract.
        /// </summary>
        public CContact contact;
    }
}
