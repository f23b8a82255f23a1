/*
 * Carries a user's own settings on one contact through data contracts; the class declares no id of
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// The user's own settings on a contact.
    /// </summary>
    [DataContract]
    public class CPersonalInfos
    {
        [DataMember]
        public string DefaultPhone { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Guids of the user's contacts lists that this contact belongs to; the list stays null
        /// until it is set.
        /// </summary>
        [DataMember]
        public List<string> ContactsListsGuids { get; set; }
    }
}
