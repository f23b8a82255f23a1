/*
 * Stored company record, tagged ADMIN, with only a name and a Guid _id that CGuidGenerator fills
 * when empty on save. Unknown stored elements are skipped on load.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CCompany
    {
        private string _guid;
        private string _name;

        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
