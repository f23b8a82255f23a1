/*
 * Describes a phone device, including its number, domain, type, PBX link, addresses, credentials
 * and nested SIP settings. It is stored in the CDevice collection and also appears in
 * CContact.Devices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A phone device.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CDevice
    {
        /// <summary>
        /// The driver assigns ids only to the top-level document being saved, so a CDevice embedded
        /// in a contact keeps whatever Guid it was given.
        /// </summary>
        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string DomainGuid { get; set; }

        [DataMember]
        public EServiceDeviceType Type { get; set; }

        [DataMember]
        public int Parent { get; set; }

        [DataMember]
        public int Cco { get; set; }

        [DataMember]
        public bool AutoStart { get; set; }

        [DataMember]
        public bool IsOneNumber { get; set; }

        [DataMember]
        public string PbxLinkGuid { get; set; }

        [DataMember]
        public string PbxDomain { get; set; }

        [DataMember]
        public string Ip { get; set; }

        [DataMember]
        public EProtocol Protocole { get; set; }

        /// <summary>
        /// MediaProtocole is a plain int, unlike Protocole, which is an EProtocol.
        /// </summary>
        [DataMember]
        public int MediaProtocole { get; set; }

        [DataMember]
        public string Pass { get; set; }

        [DataMember]
        public string AdminUsername { get; set; }

        [DataMember]
        public string AdminPassword { get; set; }

        /// <summary>
        /// It is stored as a subdocument inside the device's own document.
        /// </summary>
        [DataMember]
        public CSipConfiguration SipConfiguration { get; set; }
    }
}
