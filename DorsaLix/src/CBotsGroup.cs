/*
 * Stored group record, tagged ADMIN, that ties a list of CDevice entries and one ECodec to an
 * application and a domain by guid. The devices are embedded in the group document as a list, and
 * ApplicationGuid and DomainGuid carry CIndex.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CBotsGroup
    {
        private string _guid;
        private string _applicationGuid;
        private List<CDevice> _devices;
        private ECodec _codec;
        private string _domainGuid;


        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [CIndex]
        public string ApplicationGuid
        {
            get { return _applicationGuid; }
            set { _applicationGuid = value; }
        }

        /// <summary>
        /// A null list is left out of the stored document, but an empty list is still written.
        /// </summary>
        [BsonIgnoreIfNull]
        public List<CDevice> Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }

        public ECodec Codec
        {
            get { return _codec; }
            set { _codec = value; }
        }

        [CIndex]
        public string DomainGuid
        {
            get { return _domainGuid; }
            set { _domainGuid = value; }
        }
    }
}
