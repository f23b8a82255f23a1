/*
 * Holds one call of the call history as a flat row, stored in the CCallHistory collection of the
 * DORSALIX database because the class has no CTargetDatabase. Stored fields with no matching
 * property are skipped on read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// One row of the call history.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CCallHistory
    {
        /// <summary>
        /// When a row with a null or empty Guid is saved, CGuidGenerator supplies a new guid string
        /// as its _id. A row saved with Guid already set replaces the stored row that has that id.
        /// </summary>
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string CallId { get; set; }

        [DataMember]
        public int IncomingCall { get; set; }

        [DataMember]
        public int InternalCall { get; set; }

        [DataMember]
        public int DirectionCall { get; set; }

        [DataMember]
        public int Success { get; set; }

        /// <summary>
        /// With the driver's default DateTime serialization, TimeStart, TimeStart1 and TimeEnd are
        /// stored in UTC and read back with Kind Utc.
        /// </summary>
        [DataMember]
        public DateTime TimeStart { get; set; }

        [DataMember]
        public DateTime TimeStart1 { get; set; }

        [DataMember]
        public DateTime TimeEnd { get; set; }

        [DataMember]
        public int TimeTotal { get; set; }

        [DataMember]
        public int TimeRinging { get; set; }

        [DataMember]
        public int TimeSpeaking { get; set; }

        /// <summary>
        /// CallYear through CallHour are plain ints that are set apart from the DateTime fields.
        /// Nothing here keeps them in step with TimeStart, so whoever writes a row must fill both.
        /// </summary>
        [DataMember]
        public int CallYear { get; set; }

        [DataMember]
        public int CallMonth { get; set; }

        [DataMember]
        public int CallDay { get; set; }

        [DataMember]
        public int CallDayOfMonth { get; set; }

        [DataMember]
        public int CallHour { get; set; }

        [DataMember]
        public int N { get; set; }

        [DataMember]
        public string UserGuid { get; set; }

        [DataMember]
        public string ContactGuid { get; set; }

        [DataMember]
        public string ContactFirstName { get; set; }

        [DataMember]
        public string ContactLastName { get; set; }

        [DataMember]
        public string ContactCompanyName { get; set; }

        [DataMember]
        public string ContactPhoneNumber { get; set; }

        [DataMember]
        public string ContactPhoneType { get; set; }

        [DataMember]
        public string AlertingDevice { get; set; }

        [DataMember]
        public string CallingDevice { get; set; }

        [DataMember]
        public string CalledDevice { get; set; }

        [DataMember]
        public string AnsweringDevice { get; set; }

        [DataMember]
        public string LastRedirectionDevice { get; set; }
    }
}
