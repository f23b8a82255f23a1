/*
 * The TWS user account data of a contact, carried by data contract. This includes its login,
 * enabled state, culture, active profile and voicemail password.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// What a contact has as a TWS user.
    /// </summary>
    [DataContract]
    public class CUserInfos
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// The value is false when not set, so an account is disabled unless this flag is given.
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// The culture name of the user, as a string.
        /// </summary>
        [DataMember]
        public string Culture { get; set; }

        [DataMember]
        public string ActiveProfileGuid { get; set; }

        [DataMember]
        public string CloudInfo { get; set; }

        [DataMember]
        public string Ip { get; set; }

        [DataMember]
        public string VoiceMailPassword { get; set; }
    }
}
