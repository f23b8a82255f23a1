/*
 * Holds the guids of the persons in one conversation, in the order given, under an id that
 * CGuidGenerator fills in when Guid is empty on save.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// The conversation in progress between persons.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCurrentConversation
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public List<string> PersonGuids { get; set; }
    }
}
