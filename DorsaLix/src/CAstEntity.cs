/*
 * Stored entity record, tagged ADMIN, holding a name, a name label and the guid of its domain.
 * Guid is the _id and CGuidGenerator fills it when empty. DomainGuid, Name and NameLabel each
 * carry the CIndex attribute.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CAstEntity
    {
        private string _guid;
        private string _name;
        private string _nameLabel;
        private string _domainGuid;


        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [CIndex]
        public string DomainGuid
        {
            get { return _domainGuid; }
            set { _domainGuid = value; }
        }

        [CIndex]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [CIndex]
        public string NameLabel
        {
            get { return _nameLabel; }
            set { _nameLabel = value; }
        }
    }
}
