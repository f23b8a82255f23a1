/*
 * Holds a notification in the CNotification collection, with its own generated Guid separate from
 * NotifGuid. Acls lists the guids it is meant for, and Parameter and Summary are single strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A notification shown to the guids of Acls.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CNotification
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string NotifGuid { get; set; }

        [DataMember]
        public string OwnerGuid { get; set; }

        [DataMember]
        public EActionType ActionType { get; set; }

        /// <summary>
        /// This field is named CreatedAt here but CreateOn in CDocument, so a query covering both
        /// classes must use each name.
        /// </summary>
        [DataMember]
        public DateTime CreatedAt { get; set; }

        [DataMember]
        public List<string> Acls { get; set; }

        [DataMember]
        public string Parameter { get; set; }

        [DataMember]
        public string Summary { get; set; }
    }
}
