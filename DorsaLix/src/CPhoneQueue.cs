/*
 * A call queue stored as a MongoDB document, with its name and its device; stored fields this
 * class does not declare are ignored when read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A call queue and its device.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CPhoneQueue
    {
        /// <summary>
        /// Document id, supplied by CGuidGenerator as the driver's id generator.
        /// </summary>
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public CDevice Device { get; set; }
    }
}
