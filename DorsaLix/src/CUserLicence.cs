/*
 * Stored licence record, tagged ADMIN, that holds a list of application strings under a Guid _id
 * generated when empty.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;
using System.Xml.Serialization;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CUserLicence 
    {
        private string _guid;
        private List<string> _applications;
        private bool _hasChanged;

        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public List<string> Applications
        {
            get { return _applications; }
            set { _applications = value; }
        }
        /// <summary>
        /// HasChanged exists in memory only. BsonIgnore and XmlIgnore keep it out of both the
        /// database and XML output, so it reads false after any load.
        /// </summary>
        [BsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public bool HasChanged
        {
            get { return _hasChanged; }
            set { _hasChanged = value; }
        }



    }
}
