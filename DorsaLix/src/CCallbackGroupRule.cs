/*
 * One rule of a callback group, made of an ECallbackNumberType, a string of authorized numbers and
 * an integer priority. It also carries the ADMIN tag and a Guid _id generated when empty, and it
 * appears embedded in CCallbackGroup.Rules.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.ADMIN)]
    [BsonIgnoreExtraElements]
    public class CCallbackGroupRule
    {
        private string _guid;
        private ECallbackNumberType _numberType;
        private string _authorizedNumbers;
        /// <summary>
        /// Defaults to 0 when not set; the class imposes no range on it.
        /// </summary>
        private int _priority;


        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public ECallbackNumberType NumberType
        {
            get { return _numberType; }
            set { _numberType = value; }
        }

        public string AuthorizedNumbers
        {
            get { return _authorizedNumbers; }
            set { _authorizedNumbers = value; }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }
    }
}
