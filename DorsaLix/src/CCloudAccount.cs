/*
 * Stored account record, tagged CLOUD, holding AccountOwner, Ics, Iban and Bic strings. All five
 * properties are data members, so the same values serve both DataContract and MongoDB
 * serialization.
 */
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;
using System.Runtime.Serialization;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.CLOUD)]
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCloudAccount
    {
        
        private string _accountOwner;
        private string _ics;
        private string _iban;
        private string _bic;

        /// <summary>
        /// The _id is an int. An ID of 0 counts as empty, so on save CIntIdGenerator assigns the
        /// highest stored ID plus one, giving 7 after 6.
        /// </summary>
        [BsonId(IdGenerator = typeof(CIntIdGenerator<CCloudAccount>))]
        [DataMember]
        public int ID { get; set; }


        [DataMember]
        public string AccountOwner
        {
            get { return _accountOwner; }
            set { _accountOwner = value; }
        }

        [DataMember]
        public string Ics
        {
            get { return _ics; }
            set { _ics = value; }
        }

        [DataMember]
        public string Iban
        {
            get { return _iban; }
            set { _iban = value; }
        }

        [DataMember]
        public string Bic
        {
            get { return _bic; }
            set { _bic = value; }
        }
    }
}
