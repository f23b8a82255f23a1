/*
 * One presence of a contact, carried by data contract. Each Last* property stands beside a current
 * property of the same stem: StatusBusy, Summary and UserPresenceGuid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// One presence of a contact; its Type tells where it comes from.
    /// </summary>
    [DataContract]
    public class CPresenceInfo
    {
        [DataMember]
        public EPresenceType Type { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string StatusBusy { get; set; }

        [DataMember]
        public string LastStatusBusy { get; set; }

        [DataMember]
        public string Summary { get; set; }

        [DataMember]
        public string LastSummary { get; set; }

        /// <summary>
        /// Start and End hold DateTime.MinValue when they are never set, because DateTime is a
        /// value type.
        /// </summary>
        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        /// <summary>
        /// This flag is false unless set.
        /// </summary>
        [DataMember]
        public bool IsPrivate { get; set; }

        [DataMember]
        public string UserPresenceGuid { get; set; }

        [DataMember]
        public string LastUserPresenceGuid { get; set; }
    }
}
