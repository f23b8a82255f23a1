/*
 * Holds the call that a CDocument carries in its Call property, with its Speakers nested inside
 * it. It has no BsonIgnoreExtraElements, so under the driver's defaults a stored field with no
 * matching property makes reading fail.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// The call a call document records.
    /// </summary>
    [DataContract]
    public class CCall
    {
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Device { get; set; }

        [DataMember]
        public string UserGuid { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public int IncomingCall { get; set; }

        [DataMember]
        public int Success { get; set; }

        [DataMember]
        public DateTime TimeStart { get; set; }

        [DataMember]
        public DateTime TimeStart1 { get; set; }

        [DataMember]
        public DateTime TimeEnd { get; set; }

        /// <summary>
        /// A null list is stored as a BSON null, not as an empty array.
        /// </summary>
        [DataMember]
        public List<CSpeaker> Speakers { get; set; }
    }
}
