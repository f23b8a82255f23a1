/*
 * Pairs the guid of a cloud container with its TwsServer string. CGuidGenerator fills in the guid
 * when a container with an empty Guid is saved.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A cloud container and its TWS server.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCloudContainer
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string TwsServer { get; set; }
    }
}
