/*
 * Stored callback group, tagged ADMIN, holding a name, a list of CDevice entries and a list of
 * CCallbackGroupRule entries for one domain. Devices and rules are both written inside the group
 * document as lists.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CCallbackGroup
    {
        private string _guid;
        private string _name;
        private List<CDevice> _devices;
        private List<CCallbackGroupRule> _rules;
        private string _domainGuid;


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

        /// <summary>
        /// Each list is omitted from the document when it is null, and DomainGuid carries CIndex.
        /// </summary>
        [BsonIgnoreIfNull]
        public List<CDevice> Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }

        [BsonIgnoreIfNull]
        public List<CCallbackGroupRule> Rules
        {
            get { return _rules; }
            set { _rules = value; }
        }

        [CIndex]
        public string DomainGuid
        {
            get { return _domainGuid; }
            set { _domainGuid = value; }
        }
    }
}
