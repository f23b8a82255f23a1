/*
 * Stored application record, tagged ADMIN, with a display name and a short name. Unknown stored
 * elements are skipped on load, and Guid is the _id, generated by CGuidGenerator when it is empty
 * on save.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CApplication
    {
        private string _guid;
        private string _name;
        private string _shortName;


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

        public string ShortName
        {
            get { return _shortName; }
            set { _shortName = value; }
        }
    }
}
