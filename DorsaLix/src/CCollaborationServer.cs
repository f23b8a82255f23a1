/*
 * Stored server-connection record, tagged ADMIN, for one domain: host name, port, EServerType, an
 * MsDomain value, a login, a password and a filter string. DomainGuid carries CIndex, Guid is the
 * _id that CGuidGenerator fills when empty, and stored elements without a matching property are
 * ignored.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CCollaborationServer
    {
        private string _guid;
        private string _serverName;
        /// <summary>
        /// An unset port stays 0, and nothing here checks its range.
        /// </summary>
        private int _port;
        private EServerType _serverType;
        private string _msDomain;
        private string _login;
        /// <summary>
        /// Kept and stored exactly as given; the class changes nothing in the password before it is
        /// saved.
        /// </summary>
        private string _password;
        private string _domainGuid;
        /// <summary>
        /// Free-form string whose syntax is left entirely to the code that reads it.
        /// </summary>
        private string _filter;

        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public EServerType ServerType
        {
            get { return _serverType; }
            set { _serverType = value; }
        }

        public string MsDomain
        {
            get { return _msDomain; }
            set { _msDomain = value; }
        }

        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        [CIndex]
        public string DomainGuid
        {
            get { return _domainGuid; }
            set { _domainGuid = value; }
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

    }
}
