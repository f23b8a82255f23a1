/*
 * Stored authorization record, tagged ADMIN, that links a "who" guid to a "what" guid, each paired
 * with an EGuidType and the guid of its domain. It is both a MongoDB document and a data contract.
 * Every property carries DataMember, so the same seven values pass through DataContract
 * serialization and through the database.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;
using System.Runtime.Serialization;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CAuthorization
    {
        private string _guid;
        private string _guidWho;
        /// <summary>
        /// Each EGuidType value describes the guid beside it, and this class does not check that
        /// the two agree.
        /// </summary>
        private EGuidType _guidWhoType;
        private string _guidWhoDomainGuid;
        private string _guidWhat;
        private EGuidType _guidWhatType;
        private string _guidWhatDomainGuid;


        /// <summary>
        /// Guid is the _id, filled by CGuidGenerator when empty on save.
        /// </summary>
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [DataMember]
        public string GuidWho
        {
            get { return _guidWho; }
            set { _guidWho = value; }
        }
        [DataMember]
        public EGuidType GuidWhoType
        {
            get { return _guidWhoType; }
            set { _guidWhoType = value; }
        }

        [DataMember]
        public string GuidWhoDomainGuid
        {
            get { return _guidWhoDomainGuid; }
            set { _guidWhoDomainGuid = value; }
        }

        [DataMember]
        public string GuidWhat
        {
            get { return _guidWhat; }
            set { _guidWhat = value; }
        }

        [DataMember]
        public EGuidType GuidWhatType
        {
            get { return _guidWhatType; }
            set { _guidWhatType = value; }
        }

        [DataMember]
        public string GuidWhatDomainGuid
        {
            get { return _guidWhatDomainGuid; }
            set { _guidWhatDomainGuid = value; }
        }


    }
}
