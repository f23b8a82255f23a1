/*
 * Stored user record, tagged ADMIN, carrying names, an email, an outgoing-call label with its
 * EAstOutcallLabelType, and a list of line guids. It links to an entity by EntityGuid and to
 * another user by SeldarexUserGuid, both as plain strings. Guid is the _id, generated by
 * CGuidGenerator when empty, and extra stored elements are ignored on load.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CAstUser
    {
        private string _guid;
        private string _seldarexUserGuid;
        private string _entityGuid;
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _callLabel;
        /// <summary>
        /// Stored as its integer enum value by default.
        /// </summary>
        private EAstOutcallLabelType _outcallLabelType;
        private string _outcallLabel;
        /// <summary>
        /// There is no BsonIgnoreIfNull here, so a null list is saved as an explicit null and loads
        /// back as null, not as an empty list.
        /// </summary>
        private List<string> _lineGuids;


        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string SeldarexUserGuid
        {
            get { return _seldarexUserGuid; }
            set { _seldarexUserGuid = value; }
        }
		
        public string EntityGuid
        {
            get { return _entityGuid; }
            set { _entityGuid = value; }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public EAstOutcallLabelType OutcallLabelType
        {
            get { return _outcallLabelType; }
            set { _outcallLabelType = value; }
        }

        public string OutcallLabel
        {
            get { return _outcallLabel; }
            set { _outcallLabel = value; }
        }

        public List<string> LineGuids
        {
            get { return _lineGuids; }
            set { _lineGuids = value; }
        }

    }
}
