/*
 * Describes an API key record held in the key database through the MongoDB driver and also
 * exchanged as a data contract. The id, creation data, key string, owner references and request
 * count are stored. The remaining members are marked BsonIgnore and only carry per-request results
 * such as the error message and server name; the last four are also left out of the data contract.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Runtime.Serialization;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.TWS_KEY_DATABASE)]
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CApiKey
    {
        /// <summary>
        /// The string id is filled by CGuidGenerator when the driver inserts a record whose id is
        /// empty.
        /// </summary>
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }
        [DataMember]
        public DateTime CreatedAt { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public string Key { get; set; }
        [DataMember]
        public string CompanyGuid { get; set; }
        [DataMember]
        public string AdminUserGuid { get; set; }
        [DataMember]
        public int CountRequest { get; set; }
        [DataMember]
        [BsonIgnore]
        public bool IsValid 
        { 
            // Derived only from ErrorMessage, and the setter discards its value, so deserializing
            // IsValid changes nothing; a whitespace-only message counts as valid.
            get { return string.IsNullOrWhiteSpace(ErrorMessage); } 
            set { }
        }
        [DataMember]
        [BsonIgnore]
        public string ErrorMessage { get; set; }
        [DataMember]
        [BsonIgnore]
        public string ServerName { get; set; }
        [BsonIgnore]
        [IgnoreDataMember]
        public string App { get; set; }
        [BsonIgnore]
        [IgnoreDataMember]
        public EApiKeyType Type { get; set; }
        [BsonIgnore]
        [IgnoreDataMember]
        public EApiKeyScope Scope { get; set; }
        [BsonIgnore]
        [IgnoreDataMember]
        public DateTime TimeReference { get; set; }
        
        public void ThrowIfError()
        {
            // Tests with IsNullOrEmpty rather than IsNullOrWhiteSpace, so a message of only spaces
            // throws here even though IsValid reports true.
            if (!string.IsNullOrEmpty(ErrorMessage))
                throw new CTwsException(ErrorMessage);
        }
    }
}
