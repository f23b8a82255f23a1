/*
 * Describes a file record kept in the main database and exchanged as a data contract, with an
 * integer id assigned by CIntIdGenerator on insert, a stored file id, a creation date and a file
 * name.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Runtime.Serialization;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.DORSALIX)]
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCloudSepaFile
    {
        [BsonId(IdGenerator = typeof(CIntIdGenerator<CCloudSepaFile>))]
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string FileId { get; set; }
        [DataMember]
        public DateTime CreationDate { get; set; }
        [DataMember]
        public string Filename { get; set; }
    }
}
