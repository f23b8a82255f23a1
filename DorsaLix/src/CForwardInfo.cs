/*
 * Holds one line's call-forwarding targets for three cases: immediate (Imm), no answer (NoAns) and
 * busy (Busy), each as a base, Ext and Int string. It also holds a personal number and two flags.
 * The class is marked both [Serializable] and [DataContract], and each DataMember property wraps a
 * private field with no extra logic. The constructor sets every string to empty and IsUpdated to
 * true, so a fresh object holds no null strings. ToString flattens the values into one
 * semicolon-separated line.
 */
using System;
using TWS_Constants;
using MongoDB.Bson;
using MongoDB.Driver.Builders;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace DorsaLix
{
    /// <summary>
    /// All forwards information
    /// </summary>
    [Serializable]
    [DataContract]
    public class CForwardInfo
    {
        /// <summary>
        /// XmlIgnore excludes it from XML serialization, and it has no DataMember, so DataContract
        /// serialization also leaves it out.
        /// </summary>
        [XmlIgnore]
        public int Count = 0;

        /// <summary>
        /// Backing fields for the nine DataMember properties below; DataContract serialization goes
        /// through the properties, so the fields themselves carry no attributes.
        /// </summary>
        private string _imm;
        private string _immExt;
        private string _immInt;
        private string _noAns;
        private string _noAnsExt;
        private string _noAnsInt;
        private string _busy;
        private string _busyExt;
        private string _busyInt;

        private string _personnalNumber;

        private bool _isSoftPhone;

        /// <summary>
        /// The constructor sets this to true, so a new object starts out marked as updated.
        /// </summary>
        private bool _isUpdated;

        #region accessors/modifiers
        [DataMember]
        public string Imm { get { return _imm; } set { _imm = value; } }
        [DataMember]
        public string ImmExt { get { return _immExt; } set { _immExt = value; } }
        [DataMember]
        public string ImmInt { get { return _immInt; } set { _immInt = value; } }

        [DataMember]
        public string NoAns { get { return _noAns; } set { _noAns = value; } }
        [DataMember]
        public string NoAnsExt { get { return _noAnsExt; } set { _noAnsExt = value; } }
        [DataMember]
        public string NoAnsInt { get { return _noAnsInt; } set { _noAnsInt = value; } }

        [DataMember]
        public string Busy { get { return _busy; } set { _busy = value; } }
        [DataMember]
        public string BusyExt { get { return _busyExt; } set { _busyExt = value; } }
        [DataMember]
        public string BusyInt { get { return _busyInt; } set { _busyInt = value; } }
        #endregion


        /// <summary>
        /// Serialized like the forward values, but ToString does not include it.
        /// </summary>
        [DataMember]
        public string PersonnalNumber { get { return _personnalNumber; } set { _personnalNumber = value; } }

        [DataMember]
        public bool IsSoftPhone { get { return _isSoftPhone; } set { _isSoftPhone = value; } }


        [DataMember]
        public bool IsUpdated { get { return _isUpdated; } set { _isUpdated = value; } }
        /// <summary>
        /// Default value
        /// </summary>
        public CForwardInfo()
        {
            _isUpdated = true;
            _isSoftPhone = false;

            // Strings start empty rather than null, so callers can compare them or call string
            // methods on them without a null check.
            Imm = string.Empty;
            ImmExt = string.Empty;
            ImmInt = string.Empty;

            NoAns = string.Empty;
            NoAnsExt = string.Empty;
            NoAnsInt = string.Empty;

            Busy = string.Empty;
            BusyExt = string.Empty;
            BusyInt = string.Empty;

            PersonnalNumber = string.Empty;
        }

        #region public methods
        /// <summary>
        /// Display value of CForwardInfo object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Builds the text in a fixed order: Busy, then Imm, then NoAns, each as base, Int,
            // Ext, with short tags. A default object gives
            // "B-;Bi-;Be-;I-;Ii-;Ie-;N-;Ni-;Ne-;IsS-False;Upd-True;".
            string content = "";

            if (this != null)
            {
                content = content + "B-" + Busy + ";";
                content = content + "Bi-" + BusyInt + ";";
                content = content + "Be-" + BusyExt + ";";
                content = content + "I-" + Imm + ";";
                content = content + "Ii-" + ImmInt + ";";
                content = content + "Ie-" + ImmExt + ";";
                content = content + "N-" + NoAns + ";";
                content = content + "Ni-" + NoAnsInt + ";";
                content = content + "Ne-" + NoAnsExt + ";";
                // bool.ToString yields "True" or "False" with a capital first letter.
                content = content + "IsS-" + IsSoftPhone.ToString() + ";";
                content = content + "Upd-" + IsUpdated.ToString() + ";";

            }
            else
            {
                content = "null";
            }
            return content;
        }
        #endregion
    }
}
