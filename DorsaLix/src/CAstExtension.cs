/*
 * Stored extension record, tagged ADMIN, that gathers the numbers, credentials, device data and
 * free-form settings of one extension. It points to its domain, user and context only by guid
 * strings, and nothing here checks that those records exist. Guid is the document _id, filled by
 * CGuidGenerator when empty on save, and stored elements with no matching property are skipped
 * when loading.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CAstExtension
    {
        private string _guid;
        private string _name;
        private string _number;
        private string _did;
		private string _gsm;
        private string _userName;
        private string _email;
        private string _password;
        private string _contextGuid;
        private string _domainGuid;
		private string _userGuid;
        private string _macAddress;
        /// <summary>
        /// The driver names stored elements after the properties, so ProvisionningCode keeps this
        /// exact spelling in the database, and renaming the property would change the element name.
        /// </summary>
        private string _provisionningCode;
        private string _model;
        /// <summary>
        /// Neither dictionary has BsonIgnoreIfNull, so a null value is written as an explicit null.
        /// Under the driver's default mapping a filled dictionary becomes a subdocument whose
        /// element names are the keys.
        /// </summary>
        private Dictionary<string, string> _extraParameters;
        private Dictionary<string, string> _extraPbxInfos;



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
		public string UserGuid
        {
            get { return _userGuid; }
            set { _userGuid = value; }
        }
		
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public string Did
        {
            get { return _did; }
            set { _did = value; }
        }

        public string Gsm
        {
            get { return _gsm; }
            set { _gsm = value; }
        }

        public string MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; }
        }

        public string ProvisionningCode
        {
            get { return _provisionningCode; }
            set { _provisionningCode = value; }
        }

        public string Model
        {
            get { return _model; }
            set { _model = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string ContextGuid
        {
            get { return _contextGuid; }
            set { _contextGuid = value; }
        }

        public Dictionary<string, string> ExtraParameters
        {
            get { return _extraParameters; }
            set { _extraParameters = value; }
        }

        public Dictionary<string, string> ExtraPbxInfos
        {
            get { return _extraPbxInfos; }
            set { _extraPbxInfos = value; }
        }
    }
}
