/*
 * Persistent admin-user record, tagged ADMIN by CTargetDatabase, holding a login name, a password
 * and a super-user flag. Its Guid is the document _id, and CGuidGenerator fills an empty one on
 * save. Company links are stored only as a list of guids; the CMiniData list is never written.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CAdminUser
    {
        private string _guid;
        private string _username;
        private string _password;
        private bool _isSuperUser;
        /// <summary>
        /// Stored only when non-null; a null list leaves the element out of the document.
        /// </summary>
        private List<string> _companiesGuids;
        private List<CMiniData> _companies;


        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public bool IsSuperUser
        {
            get { return _isSuperUser; }
            set { _isSuperUser = value; }
        }

        [BsonIgnoreIfNull]
        public List<string> CompaniesGuids
        {
            get { return _companiesGuids; }
            set { _companiesGuids = value; }
        }
        [BsonIgnore]
        public List<CMiniData> CompaniesList
        {
            get { return _companies; }
            set { _companies = value; }
        }

    }
}
