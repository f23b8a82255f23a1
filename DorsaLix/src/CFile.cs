using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A file of the files store: its contents are in GridFS under the same guid.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CFile
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        [DataMember]
        public long Size { get; set; }
    }
}
