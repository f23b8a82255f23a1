/*
 * Stored tracking record, tagged CLOUD, that notes for one container guid when an email of a given
 * ECloudTrackingAction type was sent, together with an Ok flag. All five properties are data
 * members as well as stored fields.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;
using System.Runtime.Serialization;

namespace DorsaLix
{
    [CTargetDatabase(EDorsaLix.CLOUD)]
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCloudContainerTracking
    {
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        private string _containerGuid;
        /// <summary>
        /// A DateTime left unset stays DateTime.MinValue. The MongoDB driver stores DateTime values
        /// in UTC by default, so local times are converted on save.
        /// </summary>
        private DateTime _dateSendEMail;
        private ECloudTrackingAction _emailType;
        private bool _ok;

        [DataMember]
        public DateTime DateSendEMail
        {
            get { return _dateSendEMail; }
            set { _dateSendEMail = value; }
        }

        [DataMember]
        public string ContainerGuid
        {
            get { return _containerGuid; }
            set { _containerGuid = value; }
        }

        [DataMember]
        public ECloudTrackingAction EmailType
        {
            get { return _emailType; }
            set { _emailType = value; }
        }

        [DataMember]
        public bool Ok
        {
            get { return _ok; }
            set { _ok = value; }
        }
    }
}
