/*
 * Stored context record, tagged ADMIN, tied to a domain and to an entity through their guid
 * strings and classified by an EAstContextType value. Guid is the _id, generated by CGuidGenerator
 * when empty, and extra stored elements are ignored on load.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CAstContext
    {
        private string _guid;
        private string _name;
        private string _entityGuid;
        private string _domainGuid;
        /// <summary>
        /// The MongoDB driver stores enums as their integer value by default, so renumbering
        /// EAstContextType members changes how existing documents read back.
        /// </summary>
        private EAstContextType _contextType;
        private List<string> _contextIncluded;

        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string DomainGuid
        {
            get { return _domainGuid; }
            set { _domainGuid = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string EntityGuid
        {
            get { return _entityGuid; }
            set { _entityGuid = value; }
        }

        public EAstContextType ContextType
        {
            get { return _contextType; }
            set { _contextType = value; }
        }

        public List<string> ContextIncluded
        {
            get { return _contextIncluded; }
            set { _contextIncluded = value; }
        }
    }
}
