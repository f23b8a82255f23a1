using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// What a user gets at login: the user, its parameters, queues and applications.
    /// </summary>
    [DataContract]
    public class CUserProfile
    {
        [DataMember]
        public CContact User { get; set; }

        [DataMember]
        public EPbxType PbxType { get; set; }

        [DataMember]
        public List<CMiniParameter> Parameters { get; set; }

        [DataMember]
        public List<CPhoneQueue> PhoneQueues { get; set; }

        [DataMember]
        public List<string> AuthorizedApplications { get; set; }
    }
}
