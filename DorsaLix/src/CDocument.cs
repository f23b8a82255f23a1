/*
 * Holds one timeline entry of its owner in the CDocument collection, with CGuidGenerator filling
 * in Guid on save when it is empty. Acls and AclsDeny are plain lists of guids, and the To fields
 * hold the other party's name, picture and phone in the document itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A timeline document (call, SMS, ...) of its owner, readable by the guids of Acls and not by those of AclsDeny.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CDocument
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string OwnerGuid { get; set; }

        /// <summary>
        /// With the driver's default DateTime serialization, CreateOn is stored in UTC and read
        /// back with Kind Utc.
        /// </summary>
        [DataMember]
        public DateTime CreateOn { get; set; }

        [DataMember]
        public EActionType ActionType { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public List<string> Acls { get; set; }

        [DataMember]
        public List<string> AclsDeny { get; set; }

        [DataMember]
        public string ToGuid { get; set; }

        [DataMember]
        public string ToFirstName { get; set; }

        [DataMember]
        public string ToLastName { get; set; }

        [DataMember]
        public string ToPicture { get; set; }

        [DataMember]
        public string ToPhone { get; set; }

        [DataMember]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Holds the CCall as a subdocument; under the driver's defaults, a null Call is stored as
        /// a BSON null.
        /// </summary>
        [DataMember]
        public CCall Call { get; set; }
    }
}
