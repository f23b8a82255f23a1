/*
 * Describes one cloud customer company as both a MongoDB document and a DataContract type. It
 * holds the name, contact person, credentials, assigned servers, edition, option, active flag and
 * validity dates. Email is the only property with logic, and its setter lowercases every value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix.Cloud
{
    /// <summary>
    /// When a stored document is read, fields that have no matching member are ignored instead of
    /// raising an error.
    /// </summary>
    [DataContract]
    [BsonIgnoreExtraElements]
    [CTargetDatabase(EDorsaLix.DB_CORE)]
    public class CCloudCompany
    {
        // IMPORTANT : TargetDatabase stands for the physical database where the document must be written !!! NOT THE LOGICAL DESTINATION

        [BsonId(IdGenerator = typeof(CGuidGenerator))]
        [DataMember]
        public string Guid;

        [DataMember]
        public List<string> TwsDomains;

         [DataMember]
        public string Name;
         /// <summary>
         /// Backing field for Email; it is null until Email is first set.
         /// </summary>
         private string _email;

         [DataMember]
        public string Country;
         [DataMember]
        public string Lastname;
         [DataMember]
        public string Firstname;
 
         [DataMember]
        public string Password;

         [DataMember]
        public string KamailioServer;
         [DataMember]
        public string TwsServer;
         [DataMember]
        public string CloudEdition;
         [DataMember]
        public string CloudOption;

         /// <summary>
         /// With EmitDefaultValue false, CreatedOn and EndOn are left out of DataContract output
         /// while they hold default(DateTime).
         /// </summary>
         [DataMember(IsRequired = false, EmitDefaultValue = false)]
         public DateTime CreatedOn;

         [DataMember(IsRequired = false, EmitDefaultValue = false)]
         public DateTime EndOn;

        [DataMember]
         public bool isActive;


        [DataMember]
         public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                // A null value throws here, so Email cannot be cleared by assigning null.
                _email = value.ToLower();
            }
        }

    }
}
