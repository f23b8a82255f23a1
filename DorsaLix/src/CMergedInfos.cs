/*
 * Embedded in CContact.MergedInfos, this lists the guids of the merged contacts and directories
 * along with directory names. Nothing here keeps DirectoriesGuids and DirectoriesNames the same
 * length or in the same order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// How a contact merges contacts of several directories.
    /// </summary>
    [DataContract]
    public class CMergedInfos
    {
        [DataMember]
        public bool IsDeleted { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public List<string> ContactsGuids { get; set; }

        [DataMember]
        public List<string> DirectoriesGuids { get; set; }

        [DataMember]
        public List<string> DirectoriesNames { get; set; }

        [DataMember]
        public List<string> InternalKeys { get; set; }
    }
}
