/*
 * Records where a contact comes from: its directory, its owner, a priority and its keys. It is
 * embedded in CContact.DirectoryInfos with no id of its own, and nothing here checks its lists for
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// Where a contact comes from in its directory.
    /// </summary>
    [DataContract]
    public class CDirectoryInfos
    {
        [DataMember]
        public string DirectoryGuid { get; set; }

        [DataMember]
        public string OwnerGuid { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public string ExternalKey { get; set; }

        [DataMember]
        public List<string> InternalKeys { get; set; }

        [DataMember]
        public List<string> Reverses { get; set; }

        [DataMember]
        public List<string> Searches { get; set; }
    }
}
