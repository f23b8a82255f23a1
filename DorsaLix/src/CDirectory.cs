/*
 * Holds only a directory's Guid, which CGuidGenerator fills in on save when it is empty. Stored
 * fields with no matching property are skipped on read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A contacts directory.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CDirectory
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }
    }
}
