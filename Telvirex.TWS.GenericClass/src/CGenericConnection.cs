#region User/System Using Directives
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Data.Odbc;
using System.Collections.Generic;
#endregion

#region Telvirex Using Directives
using TWS_Constants;
using TWS_Logger;
using DorsaLix;
using TWS_Context;
using System.Threading.Tasks;
using System.Collections;
#endregion

namespace Telvirex.TWS.GenericClass
{
    #region DataContract

    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization. KnownType registers
    /// CGenericUser so the serializer accepts the party objects held in m_Users and the user
    /// properties. XmlIgnore keeps the marked members out of XmlSerializer output.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(CGenericUser))]
    public class CGenericConnection: INotifyPropertyChanged
    {
        #region Object Members
        /// <summary>
        /// Backing store of m_userGuid. save copies it into the call's UserGuid and uses it for
        /// per-user settings, and updateSpeakerInfo parses it as a Guid and does nothing while it
        /// is null or empty.
        /// </summary>
        [XmlIgnore]
        private string _userGuid;

        /// <summary>
        /// Backing store of m_queueGuid. A non-empty value marks a connection reached through a
        /// queue: updateQueueSpeakerInfo acts only then, save adds the forwarded party only then,
        /// and updateSpeakerInfo skips the connection when this equals the user Guid.
        /// </summary>
        [XmlIgnore]
        private string _queueGuid;

        /// <summary>
        /// EmitDefaultValue = false leaves the member out of serialized data while it is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string m_ccoId = null;

        /// <summary>
        /// Copied by the copy constructor, and written to the external table's CallCrossRef column
        /// unless it is the empty string.
        /// </summary>
        [DataMember]
        public string m_connectionId = null;   

        [DataMember]
        public string m_cstaId = null;
    
        [DataMember]
        public string m_correlatorId = null;

        [DataMember]
        public string m_eventTimeStamp = null;

        /// <summary>
        /// Backing field of m_currentState. Only the property setter below writes it, and that
        /// setter also maintains the three time stamps.
        /// </summary>
        [XmlIgnore]
        private TWS_Constants.EConnectionState _currentState = EConnectionState.CallStateNone;

        [DataMember]
        public TWS_Constants.EConnectionState m_currentSubState = EConnectionState.CallStateNone;

        /// <summary>
        /// Read by updateGenericUser to choose the alerting prefix, and copied by the copy
        /// constructor.
        /// </summary>
        [DataMember]
        public TWS_Constants.EStateReason m_currentReason = EStateReason.StateReasonNone;
    
        /// <summary>
        /// The field initializer and the first two constructors set it to EventReasonNone; the copy
        /// constructor does not take the source's value.
        /// </summary>
        [DataMember]
        public TWS_Constants.EEventReason m_eventReason = EEventReason.EventReasonNone;
    
        [DataMember]
        public TWS_Constants.EMediaType m_mediaType = EMediaType.MediaTypeNone;

              
        [XmlIgnore]
        public TWS_Constants.EConnectionState m_lastState = EConnectionState.CallStateNone;

        /// <summary>
        /// save casts this enum to int for call.IncomingCall. Its numeric values are therefore what
        /// the history's IncomingCall and the external InOut column hold, and the notification and
        /// mail checks compare that int with 0. An outgoing direction also lets save skip anonymous
        /// first parties, and updateGenericUser sets prefixes only for outgoing connections. The
        /// third constructor starts it at outgoing; the others leave the enum's zero value.
        /// </summary>
        [DataMember]
        public TWS_Constants.EConnectionDirection m_connectionDirection
        {
            get { return _connectionDirection; }
            set { _connectionDirection = value; }
        }
        private TWS_Constants.EConnectionDirection _connectionDirection;

        /// <summary>
        /// Tags the trace and event-log lines, becomes the call's Device on the first save, and
        /// goes to the external Device column unless it is the empty string.
        /// </summary>
        [DataMember]
        public string m_deviceNumber
        {
            get { return _deviceNumber; }
            set { _deviceNumber = value; }
        }
        private string _deviceNumber = null;

        /// <summary>
        /// Scopes contact resolution, the ODBC settings, the media-device cache and the
        /// dialling-plan check. IsDeviceNumberInMediaDevicesList returns false when this is not in
        /// Guid format.
        /// </summary>
        [DataMember]
        public string m_domainGuid = null;

        [DataMember(EmitDefaultValue = false)]
        public string m_domainName = null;

        /// <summary>
        /// The third constructor also makes this the document Guid, which later saves use to reload
        /// the stored document. The parameterless constructor creates a Guid here without setting
        /// the document's Guid, and the copy constructor takes the source's value.
        /// </summary>
        [DataMember]
        public string m_callLogId = null;

        [DataMember(EmitDefaultValue = false)]
        public string m_callLogIdRoot2 = null;

        /// <summary>
        /// DateTime.MinValue means no alerting or answer has been seen yet; the m_currentState
        /// setter tests for it before stamping.
        /// </summary>
        [DataMember]
        public DateTime m_timeStart = DateTime.MinValue;

        /// <summary>
        /// Moves together with m_timeStart and m_timeEnd until the call is answered. save copies it
        /// to TimeStart1, and the history's ringing time is TimeStart1 minus TimeStart.
        /// </summary>
        [DataMember]
        public DateTime m_timeStart1 = DateTime.MinValue;

        /// <summary>
        /// If the state never reaches Alerting, Established or Cleared, all three stamps stay
        /// DateTime.MinValue. save then sees m_timeEnd equal to m_timeStart1 and records Success 0
        /// with durations of 0.
        /// </summary>
        [DataMember]
        public DateTime m_timeEnd = DateTime.MinValue;

        /// <summary>
        /// updateSpeakerInfo passes this to new Guid(...), so a value that is not in Guid format
        /// ends that pass in its catch. It is also the user context for each Resolve call in this
        /// class.
        /// </summary>
        [DataMember]
        public string m_userGuid
        {
            get { return _userGuid; }
            set { _userGuid = value; }
        }

        /// <summary>
        /// EmitDefaultValue false keeps a null queue Guid out of serialized data; the property adds
        /// no other logic to the backing field.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string m_queueGuid
        {
            get 
            {
                return _queueGuid; 
            }
            set 
            { 
                _queueGuid = value; 
            }
        }

        /// <summary>
        /// It has no DataMember, so it is not part of the data contract.
        /// </summary>
        public CGenericUser m_QueueUsers = null;

        /// <summary>
        /// Speaker records for the call log, appended by updateSpeakerCallLog,
        /// updateQueueSpeakerInfo and save's forwarded-party step. save returns early while it is
        /// empty and hands this same list to call.Speakers. Each constructor creates it, and
        /// updateSpeakerCallLog and updateQueueSpeakerInfo recreate it if it is null.
        /// </summary>
        [XmlIgnore]
        public List<CSpeaker> m_speakers;

        /// <summary>
        /// Display parties. Their setters keep the object while the raw number is unchanged and
        /// start a new one when it changes, so resolved names and phones last only as long as the
        /// number does.
        /// </summary>
        [XmlIgnore]
        private CGenericUser p_genericCalledSpeaker;

        [XmlIgnore]
        private CGenericUser p_genericLastRedirectedSpeaker;

        [XmlIgnore]
        private CGenericUser p_genericForwardedSpeaker;

        /// <summary>
        /// Call-log parties. save copies their public numbers into the history's device columns,
        /// and only the called one is resolved by updateSpeakerInfo, so the others hold what their
        /// setters stored. The calling, called, forwarded and last-redirected entries keep the
        /// first non-empty number, alerting follows changes, and answering keeps the latest.
        /// </summary>
        [XmlIgnore]
        private CGenericUser p_genericCalledSpeakerCallLog;

        [XmlIgnore]
        private CGenericUser p_genericCallingSpeakerCallLog;

        [XmlIgnore]
        private CGenericUser p_genericLastRedirectedSpeakerCallLog;

        [XmlIgnore]
        private CGenericUser p_genericForwardedSpeakerCallLog;

        [XmlIgnore]
        private CGenericUser p_genericAlertingSpeakerCallLog;

        [XmlIgnore]
        private CGenericUser p_genericAnsweringSpeakerCallLog;

        [XmlIgnore]
        public bool m_needSpeakerUpdate = false;

        [XmlIgnore]
        public bool m_needQueueSpeakerUpdate = false;

        /// <summary>
        /// The two speaker slots; save and the prefix logic read slot 0 as the first party. The
        /// array object is also the lock for getSpeakersLength, updateGenericUser,
        /// hasSpearkerToUpdate, setSpeaker, setSpeakerNull and removeSpeaker.
        /// </summary>
        [XmlIgnore]
        private CGenericUser[] p_genericSpeakers = new CGenericUser[2];

        /// <summary>
        /// Queue copies of the slots, kept only by setSpeaker. removeSpeaker and setSpeakerNull do
        /// not touch them. updateQueueSpeakerInfo checks slot 0 here to choose between resolving
        /// the first speaker and storing it as anonymous.
        /// </summary>
        [XmlIgnore]
        private CGenericUser[] p_genericQueueSpeakers = new CGenericUser[2];

        /// <summary>
        /// Exposes the slot array itself, not a copy, so writes through m_Users[i] change the
        /// slots. With EmitDefaultValue false, a null array is left out of serialized data.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public CGenericUser[] m_Users
        {
            get { return p_genericSpeakers; }
            set { p_genericSpeakers = value; }
        }

        /// <summary>
        /// Serialized view of the last redirected display party. setLastRedirectedSpeaker and
        /// setAltertingSpeakerCallLog also change it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public CGenericUser genericLastRedirectedUser
        {
            get { return p_genericLastRedirectedSpeaker; }
            set { p_genericLastRedirectedSpeaker = value; }
        }

        /// <summary>
        /// Serialized view of the forwarded display party. hasSpearkerToUpdate and save read it
        /// through this property.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public CGenericUser genericForwardedUser
        {
            get { return p_genericForwardedSpeaker; }
            set { p_genericForwardedSpeaker = value; }
        }

        /// <summary>
        /// Serialized view of the called display party, which updateSpeakerInfo resolves when it is
        /// flagged.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public CGenericUser genericCalledUser
        {
            get { return p_genericCalledSpeaker; }
            set { p_genericCalledSpeaker = value; }
        }

        /// <summary>
        /// Read-only and outside the data contract; setCallingSpeakerCallLog is what fills it.
        /// </summary>
        [XmlIgnore]
        public CGenericUser m_genericCallingSpeakerCallLog
        {
            get { return p_genericCallingSpeakerCallLog; }
        }

        [DataMember]
        public CCallAction m_callAction;

        /// <summary>
        /// Setting the state also stamps the call times. Three stamps carry the outcome:
        /// m_timeStart is when ringing began, m_timeStart1 is when the call was answered, and
        /// m_timeEnd is when it ended. While the call is unanswered, m_timeStart1 stays equal to
        /// m_timeStart. save() treats m_timeEnd == m_timeStart1 as "not answered", so the order of
        /// these assignments matters.
        /// </summary>
        [DataMember]
        public TWS_Constants.EConnectionState m_currentState
        {
            get { return _currentState; }

            set
            {
                // The new value is stored before the switch, so the case that runs matches it.
                // Setting the same state again runs that case again.
                _currentState = value;
                switch (_currentState)
                {
                    case EConnectionState.CallStateAlerting:
                        {
                            // Only the first alert starts the clock. A later alert on the same
                            // connection leaves the original ring start in place.
                            if (m_timeStart == DateTime.MinValue)
                            {
                                // All three stamps are made equal here. That equality is how the
                                // Established and Cleared cases below recognise a call that has
                                // not been answered yet.
                                m_timeStart = m_timeStart1 = m_timeEnd = DateTime.Now;
                            }
                            break;
                        }
                    case EConnectionState.CallStateEstablished:
                        {
                            // This is the first answer after ringing. The answer time goes into
                            // m_timeStart1, and m_timeEnd moves with it so the two stay equal
                            // until the call clears.
                            if (m_timeStart == m_timeStart1)
                            {
                                // Example: alerting at 10:00:00 and an answer at 10:00:12 leave
                                // m_timeStart at 10:00:00 and set m_timeStart1 and m_timeEnd to
                                // 10:00:12, so ringing is 12 s. A second Established finds the two
                                // starts different and keeps 10:00:12.
                                m_timeStart1 = m_timeEnd = DateTime.Now;
                            }
                            // With no alerting seen, m_timeStart and m_timeStart1 are both
                            // DateTime.MinValue. The branch above has therefore already stamped
                            // the answer time that this branch subtracts from.
                            if (m_timeStart == DateTime.MinValue)
                            {
                                // An established call with no alerting seen gets a start one tick
                                // before the answer. This keeps m_timeStart != m_timeStart1, so
                                // the call still counts as answered. Example: answered at
                                // 10:00:00.0000000, the start becomes 09:59:59.9999999.
                                m_timeStart = m_timeStart1 - new TimeSpan(1);
                            }
                            break;
                        }
                    case EConnectionState.ConnectionCleared:
                        {
                            // The end time is taken at every clear, even a repeated one.
                            m_timeEnd = DateTime.Now;
                            if (m_timeStart == m_timeStart1)
                            {
                                // The call cleared without being answered. Pulling m_timeStart1 up
                                // to the end makes m_timeEnd == m_timeStart1, and save() then
                                // records Success = 0. Example: ringing 10:00:00 to 10:00:20 gives
                                // start1 = end = 10:00:20, so ringing is 20 s and speaking is 0 s.
                                m_timeStart1 = m_timeEnd;
                            }
                            break;
                        }
                    // Any other state, held and conference included, leaves the three stamps as
                    // they are.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// save raises this before any database work, and updateQueueSpeakerInfo saves only while
        /// it is false. Each constructor starts it false, the copy constructor included.
        /// </summary>
        [XmlIgnore]
        public bool m_IsSaved = false;

        [XmlIgnore]
        public byte[] m_DynamicId;
        [XmlIgnore]
        public string m_NextActionCall = "test";
        /// <summary>
        /// Written to the external table's RootCallCrossRef column when it is neither null nor
        /// empty.
        /// </summary>
        [XmlIgnore]
        public string connectionRoot;
        [XmlIgnore]
        public string connectionChild;
        [XmlIgnore]
        public Hashtable sameConnectionIds;
        /// <summary>
        /// updateGenericUser sets or clears prefixes only when this equals 129 on an outgoing
        /// connection; any other value leaves the prefixes untouched.
        /// </summary>
        [XmlIgnore]
        public int m_monitorSet = 0;
        /// <summary>
        /// The stored document for this call. save reads its Call, IsOpen, Guid and OwnerGuid, and
        /// on a later pass replaces this reference with the copy loaded from the database. The copy
        /// constructor shares the object with its source.
        /// </summary>
        [XmlIgnore]
        public CDocument m_doc;

        /// <summary>
        /// This is shared by all connections. It maps a domain Guid to its cached media device
        /// numbers.
        /// </summary>
        private static Dictionary<string, List<string>> _domainVirtualDevicesNumberDic;
        #endregion


        #region Constructors
        /// <summary>
        /// Leaves user, domain and queue null and direction at the enum's zero value, and sets no
        /// Guid or owner on the document. The state assignment below goes through the setter, whose
        /// CallStateNone case changes no stamp.
        /// </summary>
        public CGenericConnection()
        {
            ClTrace.WriteLine("CGenericConnection()->TODO");

            // Every new connection gets its own call-log Guid.
            m_callLogId = Guid.NewGuid().ToString();
            m_eventReason = EEventReason.EventReasonNone;
            m_currentState = EConnectionState.CallStateNone;

            // save reads m_speakers.Count without a null check, so each constructor creates the
            // list.
            m_speakers = new List<CSpeaker>();
            
            m_doc = new CDocument();
            m_IsSaved = false;
        }

        /// <summary>
        /// Copies the identifiers and state and shares the same document object with the source.
        /// Speakers are not copied, and the copy starts unsaved.
        /// </summary>
        public CGenericConnection(ref CGenericConnection genericConnection)
        {
            m_connectionId = genericConnection.m_connectionId;
            m_callLogId = genericConnection.m_callLogId;

            // This goes through the setter while the new object's stamps are still
            // DateTime.MinValue, and the source's times are not copied. Example: copying an
            // Established state stamps m_timeStart1 and m_timeEnd with the current time and
            // m_timeStart one tick earlier, so the copy looks answered just now.
            m_currentState = genericConnection.m_currentState;
            m_currentReason = genericConnection.m_currentReason;
            m_deviceNumber = genericConnection.m_deviceNumber;
            m_eventReason = EEventReason.EventReasonNone;

            m_speakers = new List<CSpeaker>();
            // Both connections then point to one document. A save through either sets its Call and
            // IsOpen for both, until a later save replaces the reference with the reloaded copy.
            m_doc = genericConnection.m_doc;
            m_IsSaved = false;

        }



        /// <summary>
        /// Creates the call document under a new call-log Guid. Its owner is the user, who is also
        /// its only ACL entry. Outgoing is the direction until something else sets it.
        /// </summary>
        public CGenericConnection(string szDomain, string userGuid, string szConnId)
        {
            m_connectionId = szConnId;

            m_speakers = new List<CSpeaker>();

            // One Guid names both the call log and the document, which links m_callLogId to the
            // stored CDocument.
            m_callLogId = Guid.NewGuid().ToString();
            m_userGuid = userGuid;
            m_domainGuid = szDomain;
            // Until changed, save skips this connection when its first party is anonymous, and
            // updateGenericUser may set prefixes on it.
            m_connectionDirection = EConnectionDirection.ConnectionDirectionOutgoing;
            m_IsSaved = false;
            
            m_doc = new CDocument();
            m_doc.Guid = this.m_callLogId;
            // The owner is also the key under which save looks up or creates the missed-call
            // notification.
            m_doc.OwnerGuid = this.m_userGuid;
            m_doc.CreateOn = DateTime.Now;
            m_doc.ActionType = EActionType.CALL;
            m_doc.Subject = "";
            m_doc.Acls = new List<string>();
            m_doc.Acls.Add(this.m_userGuid);

        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Writes the short message to the trace, and the message, source and stack trace to the
        /// event log as an error. Both are tagged with m_deviceNumber and the caller's name.
        /// </summary>
        public void writeException(Exception ex, string source)
        {
            ClTrace.WriteLine("CGenericConnection({0})->" + source + "->Exception: {1}", m_deviceNumber, ex.Message);
            ClTraceEvt.WriteEvt("CGenericConnection({0})->" + source + "->Exception:: {1}\n{2}\n{3}", EventLogEntryType.Error, m_deviceNumber, ex.Message, ex.Source, ex.StackTrace);
        }

        /// <summary>
        /// Returns the slot as stored, or null when it is empty. An index outside 0 and 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public CGenericUser getGenericSpeaker(int number)
        {
            return p_genericSpeakers[number];
        }

        public void setCurrentState()
        {
            ClTrace.WriteLine("CGenericConnection()->setCurrentState()->TODO");
        }
        #endregion

        #region Public User Methods
        /// <summary>
        /// Same lookup as getGenericSpeaker, with the same bounds.
        /// </summary>
        public CGenericUser getSpeaker(int number)
        {
            return p_genericSpeakers[number];
        }
        /// <summary>
        /// Counts occupied slots, 0 to 2.
        /// </summary>
        public int getSpeakersLength()
        {
            int ret = 0;
            // Counts under the same lock that setSpeaker and removeSpeaker take, so the slots
            // cannot change while they are counted.
            lock (p_genericSpeakers)
            {
                try
                {
                    if (p_genericSpeakers != null)
                    {
                        for (int i = 0; i < p_genericSpeakers.Length; i++)
                        {
                            if (p_genericSpeakers[i] != null)
                            {
                                ret++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On an exception, the count reached so far is returned.
                    writeException(ex, "getSpeakersLength");
                }
            }
            return ret;
        }
        /// <summary>
        /// Sets the display prefix of a lone first speaker on outgoing connections with monitor set
        /// 129, chosen from the state and its reason. With two speakers nothing changes.
        /// </summary>
        public void updateGenericUser()
        {
            lock (p_genericSpeakers)
            {
                try
                {
                    ClTrace.WriteLine("CGenericConnection({0})->updateGenericUser()", m_deviceNumber);
                    // With both slots filled, no prefix is set or cleared, so a prefix from an
                    // earlier single-speaker state stays on slot 0.
                    if (p_genericSpeakers[1] != null && p_genericSpeakers[0] != null)
                    {
                    }
                    else if (p_genericSpeakers[0] != null)
                    {
                        if (this.m_connectionDirection == EConnectionDirection.ConnectionDirectionOutgoing && m_monitorSet == 129)
                        {
                            // Example: an alerting connection whose reason is
                            // StateReasonMaskOverflowed gets "!. ", routing gets ".. " and invalid
                            // gets "-. ".
                            switch (m_currentState)
                            {
                                case EConnectionState.CallStateRouting:
                                    p_genericSpeakers[0].m_displayPrefix = ".. ";
                                    break;
                                case EConnectionState.CallStateAlerting:
                                    // An alerting reason other than the four tested here leaves
                                    // the prefix as it was.
                                    if (m_currentReason == EStateReason.StateReasonMaskCalled)
                                    {
                                        p_genericSpeakers[0].m_displayPrefix = ".. ";
                                    }
                                    else if (m_currentReason == EStateReason.StateReasonMaskOverflowed)
                                    {
                                        p_genericSpeakers[0].m_displayPrefix = "!. ";
                                    }
                                    else if (m_currentReason == EStateReason.StateReasonMaskReplaced)
                                    {
                                        p_genericSpeakers[0].m_displayPrefix = "-. ";
                                    }
                                    else if (m_currentReason == EStateReason.StateReasonNone)
                                    {
                                        p_genericSpeakers[0].m_displayPrefix = "x. ";
                                    }
                                    break;
                                case EConnectionState.CallStateDialling:
                                    p_genericSpeakers[0].m_displayPrefix = "x. ";
                                    break;
                                case EConnectionState.CallStateInvalid:
                                    p_genericSpeakers[0].m_displayPrefix = "-. ";
                                    break;
                                default:
                                    // Any other state, established included, clears the prefix to
                                    // an empty string.
                                    p_genericSpeakers[0].m_displayPrefix = "";
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // No speaker at all: only a trace line is written.
                        ClTrace.WriteLine("CGenericConnection({0})->updateGenericUser(NotFound)", m_deviceNumber);
                    }
                    ClTrace.WriteLine("CGenericConnection({0})->updateGenericUser->End()", m_deviceNumber);
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, and any prefix set before the failure is
                    // kept.
                    writeException(ex, "updateGenericUser");
                }
            }
        }
        
        /// <summary>
        /// Also checks the forwarded party. The called and last redirected parties are not part of
        /// this check.
        /// </summary>
        public bool hasSpearkerToUpdate()
        {
            bool ret = false;
            if (p_genericSpeakers != null)
            {
                lock (p_genericSpeakers)
                {
                    // The scan does not stop at the first hit; the result is true when either slot
                    // or the forwarded party is flagged. updateSpeakerInfo only prints this result
                    // in a trace line and checks each party's flag itself.
                    foreach (CGenericUser gs in p_genericSpeakers)
                    {
                        if (gs != null)
                            if (gs.m_needUpdate)
                                ret = true;
                    }
                    if (this.genericForwardedUser != null)
                    {
                        if (this.genericForwardedUser.m_needUpdate)
                            ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Sets slot 0 or 1 in both the speaker array and its queue copy. An existing entry is kept
        /// and only its raw number is replaced, which keeps its resolved details. number must be 0
        /// or 1.
        /// </summary>
        public CGenericUser setSpeaker(int number, string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            ClTrace.WriteLine("CGenericConnection()->setSpeaker()->TODO");

            lock (p_genericSpeakers)
            {
                try
                {
                    if (p_genericSpeakers[number] == null)
                    {
                        p_genericSpeakers[number] = new CGenericUser(domainGuid, connectionDirection, user);
                    }
                    else
                    {
                        p_genericSpeakers[number].m_rawUserNumber = user;
                    }
                    // The queue copy is a separate object built from the same arguments, so
                    // resolving the main slot does not fill it.
                    if (p_genericQueueSpeakers[number] == null)
                    {
                        p_genericQueueSpeakers[number] = new CGenericUser(domainGuid, connectionDirection, user);
                    }
                    else
                    {
                        p_genericQueueSpeakers[number].m_rawUserNumber = user;
                    }
                }
                catch (Exception ex)
                {
                    // An index outside 0 and 1 is logged here. The statements after the lock index
                    // the array again, so the same exception then leaves the method.
                    writeException(ex, "setSpeaker");
                }
            }

            // Every call to this method clears the red-list mark on the speaker.
            p_genericSpeakers[number].m_IsRedList = false;

            return p_genericSpeakers[number];
        }
        /// <summary>
        /// null clears the party. The same number keeps the existing object with its resolved
        /// details. A different number starts a new, unresolved one.
        /// </summary>
        public CGenericUser setLastRedirectedSpeaker(string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            if (user == null)
            {
                p_genericLastRedirectedSpeaker = null;
            }
            else if (p_genericLastRedirectedSpeaker == null)
            {
                p_genericLastRedirectedSpeaker = new CGenericUser(domainGuid, connectionDirection, user);
            }
            else if (p_genericLastRedirectedSpeaker.m_rawUserNumber != user)
            {
                p_genericLastRedirectedSpeaker = new CGenericUser(domainGuid, connectionDirection, user);
            }
            return p_genericLastRedirectedSpeaker;
        }

        /// <summary>
        /// Same rule as setLastRedirectedSpeaker: null clears, the same number keeps the object,
        /// and a different number starts a new one. save resolves this party again and, for queue
        /// calls, adds it as a forwarded speaker.
        /// </summary>
        public CGenericUser setForwardedSpeaker(string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            if (user == null)
            {
                p_genericForwardedSpeaker = null;
            }
            else if (p_genericForwardedSpeaker == null)
            {
                p_genericForwardedSpeaker = new CGenericUser(domainGuid, connectionDirection, user);
            }
            else if (p_genericForwardedSpeaker.m_rawUserNumber != user)
            {
                p_genericForwardedSpeaker = new CGenericUser(domainGuid, connectionDirection, user);
            }
            return p_genericForwardedSpeaker;
        }

        /// <summary>
        /// Same replace-on-change rule for the called party, which updateSpeakerInfo resolves when
        /// it is flagged.
        /// </summary>
        public CGenericUser setCalledSpeaker(string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            if (user == null)
            {
                p_genericCalledSpeaker = null;
            }
            else if (p_genericCalledSpeaker == null)
            {
                p_genericCalledSpeaker = new CGenericUser(domainGuid, connectionDirection, user);
            }
            else if (p_genericCalledSpeaker.m_rawUserNumber != user)
            {
                p_genericCalledSpeaker = new CGenericUser(domainGuid, connectionDirection, user);
            }
            return p_genericCalledSpeaker;
        }

        /// <summary>
        /// The call-log parties keep the first non-empty number they get and ignore later ones, so
        /// the history shows the original parties.
        /// </summary>
        public CGenericUser setCalledSpeakerCallLog(string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            if (p_genericCalledSpeakerCallLog == null)
            {
                // A null or empty number creates nothing, so a later non-empty one can still be
                // recorded.
                if (!string.IsNullOrEmpty(user))
                {
                    p_genericCalledSpeakerCallLog = new CGenericUser(domainGuid, connectionDirection, user);
                }
            }
            return p_genericCalledSpeakerCallLog;
        }
        /// <summary>
        /// Same first-non-empty rule; save writes the public number to CallingDevice.
        /// </summary>
        public CGenericUser setCallingSpeakerCallLog(string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            if (p_genericCallingSpeakerCallLog == null)
            {
                if (!string.IsNullOrEmpty(user))
                {
                    p_genericCallingSpeakerCallLog = new CGenericUser(domainGuid, connectionDirection, user);
                }
            }
            return p_genericCallingSpeakerCallLog;
        }
        /// <summary>
        /// Same first-non-empty rule. save writes it to LastRedirectionDevice, where the
        /// last-redirected call-log entry overrides it.
        /// </summary>
        public CGenericUser setForwardedSpeakerCallLog(string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            if (p_genericForwardedSpeakerCallLog == null)
            {
                if (!string.IsNullOrEmpty(user))
                {
                    p_genericForwardedSpeakerCallLog = new CGenericUser(domainGuid, connectionDirection, user);
                }
            }
            return p_genericForwardedSpeakerCallLog;
        }

        /// <summary>
        /// An empty number is kept as "" on first use. When the alerting party later changes to a
        /// different non-empty number, the previous one is recorded as last redirected, both for
        /// display and for the call log.
        /// </summary>
        public CGenericUser setAltertingSpeakerCallLog(string domainGuid, EConnectionDirection connectionDirection, string user)
        {

            if (string.IsNullOrEmpty(user))
            {
                // Turning null into "" makes a null and an empty number compare equal with the
                // stored entry.
                user = string.Empty;
            }
            // The first call creates the entry even for an empty number, so this is the one
            // call-log party whose stored number can be empty.
            if (p_genericAlertingSpeakerCallLog == null)
            {
                p_genericAlertingSpeakerCallLog = new CGenericUser(domainGuid, connectionDirection, user);
            }
            else
            {
                // An empty number after a stored one keeps the earlier entry. Example: alerting
                // numbers 201, then 305, then 410 leave 410 as alerting, 305 as the displayed last
                // redirected party, and 201 as the call-log last redirected party, because the
                // call-log setter keeps its first number.
                if (p_genericAlertingSpeakerCallLog.m_rawUserNumber != user && !string.IsNullOrEmpty(user))
                {
                    // Both calls read the old entry's number, so they run before the entry is
                    // replaced.
                    setLastRedirectedSpeaker(domainGuid, connectionDirection, p_genericAlertingSpeakerCallLog.m_rawUserNumber);
                    setLastRedirectedSpeakerCallLog(domainGuid, connectionDirection, p_genericAlertingSpeakerCallLog.m_rawUserNumber);
                    p_genericAlertingSpeakerCallLog = new CGenericUser(domainGuid, connectionDirection, user);
                }
            }
            return p_genericAlertingSpeakerCallLog;
        }
        /// <summary>
        /// Unlike the other call-log setters, this one keeps the latest non-empty answering number.
        /// </summary>
        public CGenericUser setAnsweringSpeakerCallLog(string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            if (!string.IsNullOrEmpty(user))
            {
                // Each non-empty number creates a fresh entry, so earlier resolved data is
                // dropped. save writes its public number to AnsweringDevice.
                p_genericAnsweringSpeakerCallLog = new CGenericUser(domainGuid, connectionDirection, user);
            }
            return p_genericAnsweringSpeakerCallLog;
        }
        public CGenericUser setLastRedirectedSpeakerCallLog(string domainGuid, EConnectionDirection connectionDirection, string user)
        {
            // Keeps the first non-empty number even when setAltertingSpeakerCallLog reports later
            // redirections.
            if (p_genericLastRedirectedSpeakerCallLog == null)
            {
                if (!string.IsNullOrEmpty(user))
                {
                    p_genericLastRedirectedSpeakerCallLog = new CGenericUser(domainGuid, connectionDirection, user);
                }
            }
            return p_genericLastRedirectedSpeakerCallLog;
        }

        public void setSpeakerNull(int number)
        {
            // Unlike removeSpeaker, this does not move slot 1 down. Clearing slot 0 leaves slot 1
            // where it is, and save then returns early because m_Users[0] is null. Numbers of 2 or
            // more are ignored.
            lock (p_genericSpeakers)
            {
                if (p_genericSpeakers.Length > number && p_genericSpeakers[number] != null)
                {
                    p_genericSpeakers[number] = null;
                }
            }
        }

        /// <summary>
        /// Removes a matching party and moves slot 1 into slot 0, so a single remaining speaker
        /// always sits in slot 0.
        /// </summary>
        public void removeSpeaker(string remoteUser)
        {
            lock (p_genericSpeakers)
            {
                try
                {
                    // Example: slots [201, 305] and remoteUser 201 give [305, null]. With both
                    // slots holding 201, only one is removed: the second 201 moves to slot 0, and
                    // the slot 1 check below then finds null.
                    if (p_genericSpeakers[0] != null)
                    {
                        if (p_genericSpeakers[0].m_rawUserNumber == remoteUser)
                        {
                            p_genericSpeakers[0] = null;
                            if (p_genericSpeakers[1] != null)
                            {
                                p_genericSpeakers[0] = p_genericSpeakers[1];
                                p_genericSpeakers[1] = null;
                            }

                        }
                    }
                    // Matching is by raw number with ==, so a null remoteUser matches an entry
                    // whose raw number is null.
                    if (p_genericSpeakers[1] != null)
                    {
                        if (p_genericSpeakers[1].m_rawUserNumber == remoteUser)
                        {
                            p_genericSpeakers[1] = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    writeException(ex, "removeSpeaker");
                }
            }
        }

        /// <summary>
        /// Adds a resolved party to the speakers of the call log, as updateQueueSpeakerInfo does
        /// for queue calls; save() stores nothing while that list is empty.
        /// </summary>
        public static void updateSpeakerCallLog(CGenericConnection genericConnexion, CGenericUser source)
        {
            ClTrace.WriteLine("CGenericConnection()->updateSpeakerCallLog()");
            // The list is recreated if it is null, so the Add below cannot fail on it.
            if (genericConnexion.m_speakers == null) genericConnexion.m_speakers = new List<CSpeaker>();
            // getSpeakerFromContact returns null for a party without a person Guid, so only
            // resolved parties, or parties given a generated Guid, are added. updateSpeakerInfo
            // calls this for slot 0 only.
            var spk = getSpeakerFromContact(source, genericConnexion);
            if (spk != null)
                genericConnexion.m_speakers.Add(spk);
        }

        #region Update Speaker Methods

        /// <summary>
        /// Display name in this order of preference: first and last name, last name and company,
        /// first name and company, then any single one of them, and otherwise an empty string.
        /// </summary>
        public static string getUserInfoName(CGenericUser gs)
        {

            // Example: no first name, last name L and company C give "L C"; first name F alone
            // gives "F". A null gs throws.
            if (!string.IsNullOrEmpty(gs.Firstname) && !string.IsNullOrEmpty(gs.Lastname))
            {
                return gs.Firstname + " " + gs.Lastname;
            }
            else if (!string.IsNullOrEmpty(gs.Lastname) && !string.IsNullOrEmpty(gs.Company))
            {
                return gs.Lastname + " " + gs.Company;
            }
            else if (!string.IsNullOrEmpty(gs.Firstname) && !string.IsNullOrEmpty(gs.Company))
            {
                return gs.Firstname + " " + gs.Company;
            }
            else if (!string.IsNullOrEmpty(gs.Lastname))
            {
                return gs.Lastname;
            }
            else if (!string.IsNullOrEmpty(gs.Firstname))
            {
                return gs.Firstname;
            }
            else if (!string.IsNullOrEmpty(gs.Company))
            {
                return gs.Company;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a speaker record from a resolved contact. It returns null when the contact has no
        /// person Guid. The cause comes from the call state; other states leave the default cause.
        /// </summary>
        public static CSpeaker getSpeakerFromContact(CGenericUser gu, CGenericConnection gc)
        {
            CSpeaker cs = null;
            // The person Guid comes from Resolve or from the generated Guid that the update
            // methods set. A party that neither path reached yields null here.
            if (gu.PersonGuid != null)
            {
                cs = new CSpeaker();
                // Only contacts that are users carry a user Guid.
                cs.UserGuid = (gu.IsUser) ? gu.Guid : null;
                cs.PersonGuid = gu.PersonGuid;
                cs.Firstname = gu.Firstname;
                cs.Lastname = gu.Lastname;
                // Phone is the public number, which the update methods set to "*" for red-listed
                // or anonymous parties. save's correspondent choice and its InternalCall flag use
                // its length.
                cs.Phone = gu.m_publicUserNumber;
                cs.Company = gu.Company;
                cs.Picture = gu.Picture;

                // save's correspondent choice looks only at PreCallWaiting and PreCallPicked. A
                // speaker built while held, initiated or cleared is therefore picked there only as
                // the index-0 fallback.
                switch (gc.m_currentState)
                {
                    case EConnectionState.CallStateAlerting:
                        cs.Cause = ESpeakerCause.PreCallWaiting;
                        break;
                    case EConnectionState.CallStateEstablished:
                        cs.Cause = ESpeakerCause.PreCallPicked;
                        break;
                    case EConnectionState.CallStateHeld:
                        cs.Cause = ESpeakerCause.PreCallAdhoc;
                        break;
                    case EConnectionState.CallStateInitiated:
                        cs.Cause = ESpeakerCause.PreCallInitiated;
                        break;
                    case EConnectionState.ConnectionCleared:
                        cs.Cause = ESpeakerCause.PostCallLinked;
                        break;
                }
                // Each record built here is a SpeakerTo, which save writes as text into
                // ContactPhoneType.
                cs.Type = ESpeakerType.SpeakerTo;
                // Local time of when the record is built, not of any call event.
                cs.On = DateTime.Now;
            }
            return cs;
        }

        /// <summary>
        /// Resolves every party that is flagged for update against the contact directory, with the
        /// user's and domain's context. A party with no directory match gets a generated person
        /// Guid. Its name then comes from the PBX name or is left blank, and its phone is added as
        /// a work number, shown as "*" when red-listed. Each party handled has its update flag
        /// cleared. The whole pass is skipped when the connection belongs to the queue itself, or
        /// has no user.
        /// </summary>
        public static void updateSpeakerInfo(CGenericConnection genericConnexion)
        {
            ClTrace.WriteLine("CGenericConnection()->updateSpeakerInfo()->TODO");
            // save locks the same connection, so a resolve pass and a save on one connection do
            // not interleave.
            lock (genericConnexion)
            {
                try
                {
                    ClTrace.WriteLine("-----------------------------------------------updateSpeakerInfo -----------------------------");
                    ClTrace.WriteLine("updateConversationSpeakers-> device: {0} ,hasSpearkerToUpdate: {1}", genericConnexion.m_deviceNumber, genericConnexion.hasSpearkerToUpdate());
                    // The ?. operators keep this trace from failing when slot 0 is empty.
                    ClTrace.WriteLine("updateConversationSpeakers-> device: {0} ,m_needUpdate: {1}, m_rawUserNumber{2}, m_publicUserNumber: {3}", genericConnexion.m_deviceNumber, genericConnexion.p_genericSpeakers[0]?.m_needUpdate, genericConnexion.p_genericSpeakers[0]?.m_rawUserNumber, genericConnexion.p_genericSpeakers[0]?.m_publicUserNumber);
                    ClTrace.WriteLine("-----------------------------------------------updateSpeakerInfo -----------------------------");
                    // Only the two speaker slots raise this; the other parties never trigger the
                    // prefix refresh at the end.
                    bool needUpdate = false;

                    // Example: user and queue both set to the same Guid marks the queue's own
                    // connection, and the whole pass returns with each flag still set.
                    if (genericConnexion.m_queueGuid != null && genericConnexion.m_queueGuid != String.Empty && genericConnexion.m_userGuid != null && genericConnexion.m_userGuid != String.Empty && genericConnexion.m_userGuid == genericConnexion.m_queueGuid)
                        return;
                    // With no user, nothing is resolved and the update flags stay set for a later
                    // pass.
                    if (genericConnexion.m_userGuid != null && genericConnexion.m_userGuid != String.Empty)
                    {
                        // The outer lock already holds this monitor. Monitor locks are re-entrant,
                        // so the inner lock does not block.
                        lock (genericConnexion)
                        {
                            // Only checks the format. A malformed user Guid throws and ends the
                            // method through the catch.
                            Guid userGuid = new Guid(genericConnexion.m_userGuid);

                            // update of the speakers
                            if (genericConnexion.p_genericSpeakers[0] != null && genericConnexion.p_genericSpeakers[0].m_needUpdate)
                            {
                                needUpdate = true;
                                if (!String.IsNullOrEmpty(genericConnexion.p_genericSpeakers[0].m_rawUserNumber))
                                {
                                    ClTrace.WriteLine("UpdateSpeaker0 send: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericSpeakers[0].m_rawUserNumber);
                                    // The slot's object is handed to Resolve as a CContact.
                                    CContact cp = genericConnexion.p_genericSpeakers[0];
                                    // Resolve takes the contact by ref and may fill it in or
                                    // replace it. The checks that follow therefore look at cp, not
                                    // at the array slot.
                                    CContext.Controllers.Contacts.Resolve(ref cp, genericConnexion.p_genericSpeakers[0].m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);
                                    if (cp.PersonGuid == null)
                                    {
                                        ClTrace.WriteLine("UpdateSpeaker0 RETURN  null : {0}-{1}-pbxname:{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericSpeakers[0].m_rawUserNumber, genericConnexion.p_genericSpeakers[0].m_PbxName);
                                        // The generated Guid serves as both PersonGuid and Guid.
                                        // getSpeakerFromContact and save need a non-null
                                        // PersonGuid to keep this party.
                                        cp.PersonGuid = System.Guid.NewGuid().ToString();
                                        cp.Guid = cp.PersonGuid;

                                        // Example: a PBX name of "Reception" becomes the last
                                        // name, and the first name and company keep whatever the
                                        // contact already held. With no PBX name, all three are
                                        // cleared.
                                        if (!string.IsNullOrWhiteSpace(genericConnexion.p_genericSpeakers[0].m_PbxName))
                                        {
                                            cp.Lastname = genericConnexion.p_genericSpeakers[0].m_PbxName;
                                        }
                                        else
                                        {
                                            cp.Lastname = string.Empty;
                                            cp.Firstname = string.Empty;
                                            cp.Company = string.Empty;
                                        }
                                        CContactInfo ci = new CContactInfo();
                                        // For a red-listed party, the number is hidden as "*" in
                                        // both the phone entry and m_publicUserNumber, so the
                                        // speaker record and the history show "*". save's
                                        // anonymous check requires m_IsRedList to be false, so
                                        // these calls are still stored.
                                        if (genericConnexion.p_genericSpeakers[0].m_IsRedList)
                                        {
                                            ci.RedList = "Y";
                                            ci.Value = "*";
                                            ci.RawValue = "*";
                                            genericConnexion.p_genericSpeakers[0].m_publicUserNumber = "*";
                                        }
                                        else
                                        {
                                            ci.Value = genericConnexion.p_genericSpeakers[0].m_publicUserNumber;
                                            ci.RawValue = genericConnexion.p_genericSpeakers[0].m_publicUserNumber;
                                        }
                                        ci.Type = EContactInfoType.ContactInfoPhoneWork;
                                        if (cp.Phones == null)
                                        {
                                            cp.Phones = new List<CContactInfo>();
                                        }
                                        // A phone entry is added each time this branch runs, which
                                        // is once per raised flag because the flag is cleared just
                                        // below.
                                        cp.Phones.Add(ci);
                                    }
                                    // The flag is cleared and the display name rebuilt from the
                                    // names just set, before the party is added to the call log.
                                    genericConnexion.p_genericSpeakers[0].m_needUpdate = false;
                                    genericConnexion.p_genericSpeakers[0].m_UserInfoName = getUserInfoName(genericConnexion.p_genericSpeakers[0]);
                                    // Only slot 0 is added to m_speakers here. The other parties
                                    // below are resolved for display without a speaker record.
                                    updateSpeakerCallLog(genericConnexion, genericConnexion.p_genericSpeakers[0]);

                                    ClTrace.WriteLine("UpdateSpeaker0 returnB: {0}-{1}-{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericSpeakers[0].m_rawUserNumber, genericConnexion.p_genericSpeakers[0].m_UserInfoName);
                                }
                                else
                                {
                                    // No Resolve call is made for a party without a raw number.
                                    ClTrace.WriteLine("UpdateSpeaker m_rawUserNumber NULL: {0}", genericConnexion.m_deviceNumber);
                                    genericConnexion.p_genericSpeakers[0].m_needUpdate = false;

                                    // With no raw number the party is anonymous: its number
                                    // becomes "*" and its name "****". This "*" is the value
                                    // save() checks to skip anonymous outgoing calls.
                                    CContact gs = genericConnexion.p_genericSpeakers[0];
                                    CContactInfo ci = new CContactInfo();
                                    ci.RedList = "N";
                                    ci.Value = "*";
                                    ci.RawValue = "*";
                                    genericConnexion.p_genericSpeakers[0].m_publicUserNumber = "*";
                                    gs.PersonGuid = System.Guid.NewGuid().ToString();
                                    gs.Guid = gs.PersonGuid;

                                    gs.Lastname = "****";

                                    if (gs.Phones == null)
                                    {
                                        gs.Phones = new List<CContactInfo>();
                                    }
                                    gs.Phones.Add(ci);

                                    // The display name is "*" while the stored last name is
                                    // "****". This branch adds nothing to m_speakers, so if
                                    // nothing else has, save stores nothing for the connection.
                                    genericConnexion.p_genericSpeakers[0].m_UserInfoName = "*";
                                    ClTrace.WriteLine("UpdateSpeaker m_rawUserNumber NULL return: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericSpeakers[0].m_UserInfoName);
                                }
                            }


                            if (genericConnexion.p_genericSpeakers[1] != null && genericConnexion.p_genericSpeakers[1].m_needUpdate)
                            {
                                needUpdate = true;
                                // Slot 1 follows slot 0's resolve path but gets no anonymous
                                // handling: without a raw number, only its flag is cleared and its
                                // contact is left as it was.
                                if (!String.IsNullOrEmpty(genericConnexion.p_genericSpeakers[1].m_rawUserNumber))
                                {
                                    ClTrace.WriteLine("UpdateSpeaker1 send: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericSpeakers[1].m_rawUserNumber);

                                    CContact cp = genericConnexion.p_genericSpeakers[1];
                                    CContext.Controllers.Contacts.Resolve(ref cp, genericConnexion.p_genericSpeakers[1].m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);

                                    if (cp.PersonGuid == null)
                                    {
                                        cp.PersonGuid = System.Guid.NewGuid().ToString();
                                        cp.Guid = cp.PersonGuid;
                                        if (!string.IsNullOrWhiteSpace(genericConnexion.p_genericSpeakers[1].m_PbxName))
                                        {
                                            cp.Lastname = genericConnexion.p_genericSpeakers[1].m_PbxName;
                                        }
                                        else
                                        {
                                            cp.Lastname = string.Empty;
                                            cp.Firstname = string.Empty;
                                            cp.Company = string.Empty;
                                        }
                                        CContactInfo ci = new CContactInfo();
                                        if (genericConnexion.p_genericSpeakers[1].m_IsRedList)
                                        {
                                            ci.RedList = "Y";
                                            ci.Value = "*";
                                            ci.RawValue = "*";
                                            genericConnexion.p_genericSpeakers[1].m_publicUserNumber = "*";
                                        }
                                        else
                                        {
                                            ci.Value = genericConnexion.p_genericSpeakers[1].m_publicUserNumber;
                                            ci.RawValue = genericConnexion.p_genericSpeakers[1].m_publicUserNumber;
                                        }
                                        ci.Type = EContactInfoType.ContactInfoPhoneWork;
                                        if (cp.Phones == null)
                                        {
                                            cp.Phones = new List<CContactInfo>();
                                        }
                                        cp.Phones.Add(ci);
                                    }
                                    genericConnexion.p_genericSpeakers[1].m_needUpdate = false;
                                    genericConnexion.p_genericSpeakers[1].m_UserInfoName = getUserInfoName(genericConnexion.p_genericSpeakers[1]);
                                    ClTrace.WriteLine("UpdateSpeaker1 return: {0}-{1}-{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericSpeakers[1].m_rawUserNumber, genericConnexion.p_genericSpeakers[1].m_UserInfoName);
                                }
                                else
                                {
                                    genericConnexion.p_genericSpeakers[1].m_needUpdate = false;
                                }

                            }
                            // For the remaining parties, a flag set with an empty raw number is
                            // cleared without a lookup, so this pass drops the request.
                            if (genericConnexion.p_genericLastRedirectedSpeaker != null)
                            {
                                if (genericConnexion.p_genericLastRedirectedSpeaker.m_needUpdate && !String.IsNullOrEmpty(genericConnexion.p_genericLastRedirectedSpeaker.m_rawUserNumber))
                                {
                                    ClTrace.WriteLine("LastRedirectedSpeaker send: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericLastRedirectedSpeaker);
                                    CContact cp = genericConnexion.p_genericLastRedirectedSpeaker;
                                    CContext.Controllers.Contacts.Resolve(ref cp, genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);

                                    if (cp.PersonGuid == null)
                                    {
                                        cp.PersonGuid = System.Guid.NewGuid().ToString();
                                        cp.Guid = cp.PersonGuid;
                                        if (!string.IsNullOrWhiteSpace(genericConnexion.p_genericLastRedirectedSpeaker.m_PbxName))
                                        {
                                            cp.Lastname = genericConnexion.p_genericLastRedirectedSpeaker.m_PbxName;
                                        }
                                        else
                                        {
                                            cp.Lastname = string.Empty;
                                            cp.Firstname = string.Empty;
                                            cp.Company = string.Empty;
                                        }
                                        CContactInfo ci = new CContactInfo();
                                        if (genericConnexion.p_genericLastRedirectedSpeaker.m_IsRedList)
                                        {
                                            ci.RedList = "Y";
                                            ci.Value = "*";
                                            ci.RawValue = "*";
                                            genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber = "*";
                                        }
                                        else
                                        {
                                            ci.Value = genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber;
                                            ci.RawValue = genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber;
                                        }
                                        ci.Type = EContactInfoType.ContactInfoPhoneWork;
                                        if (cp.Phones == null)
                                        {
                                            cp.Phones = new List<CContactInfo>();
                                        }
                                        cp.Phones.Add(ci);
                                    }
                                    genericConnexion.p_genericLastRedirectedSpeaker.m_needUpdate = false;
                                    genericConnexion.p_genericLastRedirectedSpeaker.m_UserInfoName = getUserInfoName(genericConnexion.p_genericLastRedirectedSpeaker);
                                    ClTrace.WriteLine("LastRedirectedSpeaker return: {0}-{1}-{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericLastRedirectedSpeaker, genericConnexion.p_genericLastRedirectedSpeaker.m_UserInfoName);
                                }
                                else
                                {
                                    genericConnexion.p_genericLastRedirectedSpeaker.m_needUpdate = false;
                                }
                            }
                            // Of the call-log parties, only the called one is resolved here; save
                            // uses the others' public numbers as they are.
                            if (genericConnexion.p_genericCalledSpeakerCallLog != null)
                            {
                                if (genericConnexion.p_genericCalledSpeakerCallLog.m_needUpdate && !String.IsNullOrEmpty(genericConnexion.p_genericCalledSpeakerCallLog.m_rawUserNumber))
                                {
                                    ClTrace.WriteLine("CalledSpeakerCallLog send: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericCalledSpeakerCallLog);
                                    CContact cp = genericConnexion.p_genericCalledSpeakerCallLog;
                                    CContext.Controllers.Contacts.Resolve(ref cp, genericConnexion.p_genericCalledSpeakerCallLog.m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);
                                    if (cp.PersonGuid == null)
                                    {
                                        cp.PersonGuid = System.Guid.NewGuid().ToString();
                                        cp.Guid = cp.PersonGuid;
                                        if (!string.IsNullOrWhiteSpace(genericConnexion.p_genericCalledSpeakerCallLog.m_PbxName))
                                        {
                                            cp.Lastname = genericConnexion.p_genericCalledSpeakerCallLog.m_PbxName;
                                        }
                                        else
                                        {
                                            cp.Lastname = string.Empty;
                                            cp.Firstname = string.Empty;
                                            cp.Company = string.Empty;
                                        }
                                        CContactInfo ci = new CContactInfo();
                                        if (genericConnexion.p_genericCalledSpeakerCallLog.m_IsRedList)
                                        {
                                            ci.RedList = "Y";
                                            ci.Value = "*";
                                            ci.RawValue = "*";
                                            genericConnexion.p_genericCalledSpeakerCallLog.m_publicUserNumber = "*";
                                        }
                                        else
                                        {
                                            ci.Value = genericConnexion.p_genericCalledSpeakerCallLog.m_publicUserNumber;
                                            ci.RawValue = genericConnexion.p_genericCalledSpeakerCallLog.m_publicUserNumber;
                                        }
                                        ci.Type = EContactInfoType.ContactInfoPhoneWork;
                                        if (cp.Phones == null)
                                        {
                                            cp.Phones = new List<CContactInfo>();
                                        }
                                        cp.Phones.Add(ci);
                                    }
                                    genericConnexion.p_genericCalledSpeakerCallLog.m_needUpdate = false;
                                    genericConnexion.p_genericCalledSpeakerCallLog.m_UserInfoName = getUserInfoName(genericConnexion.p_genericCalledSpeakerCallLog);
                                    ClTrace.WriteLine("CalledSpeakerCallLogr return: {0}-{1}-{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericCalledSpeakerCallLog, genericConnexion.p_genericCalledSpeakerCallLog.m_UserInfoName);
                                }
                                else
                                {
                                    genericConnexion.p_genericCalledSpeakerCallLog.m_needUpdate = false;
                                }
                            }
                            // The forwarded party is resolved here for display. save resolves it
                            // again when it adds the forwarded speaker for a queue call.
                            if (genericConnexion.p_genericForwardedSpeaker != null)
                            {
                                if (genericConnexion.p_genericForwardedSpeaker.m_needUpdate && !String.IsNullOrEmpty(genericConnexion.p_genericForwardedSpeaker.m_rawUserNumber))
                                {
                                    ClTrace.WriteLine("ForwardedSpeaker send: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericForwardedSpeaker);
                                    CContact cp = genericConnexion.p_genericForwardedSpeaker;
                                    CContext.Controllers.Contacts.Resolve(ref cp, genericConnexion.p_genericForwardedSpeaker.m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);
                                    if (cp.PersonGuid == null)
                                    {
                                        cp.PersonGuid = System.Guid.NewGuid().ToString();
                                        cp.Guid = cp.PersonGuid;
                                        if (!string.IsNullOrWhiteSpace(genericConnexion.p_genericForwardedSpeaker.m_PbxName))
                                        {
                                            cp.Lastname = genericConnexion.p_genericForwardedSpeaker.m_PbxName;
                                        }
                                        else
                                        {
                                            cp.Lastname = string.Empty;
                                            cp.Firstname = string.Empty;
                                            cp.Company = string.Empty;
                                        }
                                        CContactInfo ci = new CContactInfo();
                                        if (genericConnexion.p_genericForwardedSpeaker.m_IsRedList)
                                        {
                                            ci.RedList = "Y";
                                            ci.Value = "*";
                                            ci.RawValue = "*";
                                            genericConnexion.p_genericForwardedSpeaker.m_publicUserNumber = "*";
                                        }
                                        else
                                        {
                                            ci.Value = genericConnexion.p_genericForwardedSpeaker.m_publicUserNumber;
                                            ci.RawValue = genericConnexion.p_genericForwardedSpeaker.m_publicUserNumber;
                                        }
                                        ci.Type = EContactInfoType.ContactInfoPhoneWork;
                                        if (cp.Phones == null)
                                        {
                                            cp.Phones = new List<CContactInfo>();
                                        }
                                        cp.Phones.Add(ci);
                                    }
                                    genericConnexion.p_genericForwardedSpeaker.m_needUpdate = false;
                                    genericConnexion.p_genericForwardedSpeaker.m_UserInfoName = getUserInfoName(genericConnexion.p_genericForwardedSpeaker);
                                    ClTrace.WriteLine("ForwardedSpeaker return: {0}-{1}-{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericForwardedSpeaker, genericConnexion.p_genericForwardedSpeaker.m_UserInfoName);
                                }
                                else
                                {
                                    genericConnexion.p_genericForwardedSpeaker.m_needUpdate = false;
                                }
                            }
                            if (genericConnexion.p_genericCalledSpeaker != null)
                            {
                                if (genericConnexion.p_genericCalledSpeaker.m_needUpdate && !String.IsNullOrEmpty(genericConnexion.p_genericCalledSpeaker.m_rawUserNumber))
                                {
                                    ClTrace.WriteLine("CalledSpeaker send: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericCalledSpeaker);
                                    CContact cp = genericConnexion.p_genericCalledSpeaker;
                                    CContext.Controllers.Contacts.Resolve(ref cp, genericConnexion.p_genericCalledSpeaker.m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);
                                    if (cp.PersonGuid == null)
                                    {
                                        cp.PersonGuid = System.Guid.NewGuid().ToString();
                                        cp.Guid = cp.PersonGuid;
                                        if (!string.IsNullOrWhiteSpace(genericConnexion.p_genericCalledSpeaker.m_PbxName))
                                        {
                                            cp.Lastname = genericConnexion.p_genericCalledSpeaker.m_PbxName;
                                        }
                                        else
                                        {
                                            cp.Lastname = string.Empty;
                                            cp.Firstname = string.Empty;
                                            cp.Company = string.Empty;
                                        }
                                        CContactInfo ci = new CContactInfo();
                                        if (genericConnexion.p_genericCalledSpeaker.m_IsRedList)
                                        {
                                            ci.RedList = "Y";
                                            ci.Value = "*";
                                            ci.RawValue = "*";
                                            genericConnexion.p_genericCalledSpeaker.m_publicUserNumber = "*";
                                        }
                                        else
                                        {
                                            ci.Value = genericConnexion.p_genericCalledSpeaker.m_publicUserNumber;
                                            ci.RawValue = genericConnexion.p_genericCalledSpeaker.m_publicUserNumber;
                                        }
                                        ci.Type = EContactInfoType.ContactInfoPhoneWork;
                                        if (cp.Phones == null)
                                        {
                                            cp.Phones = new List<CContactInfo>();
                                        }
                                        cp.Phones.Add(ci);
                                    }
                                    genericConnexion.p_genericCalledSpeaker.m_needUpdate = false;
                                    genericConnexion.p_genericCalledSpeaker.m_UserInfoName = getUserInfoName(genericConnexion.p_genericCalledSpeaker);
                                    ClTrace.WriteLine("CalledSpeaker return: {0}-{1}-{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericCalledSpeaker, genericConnexion.p_genericCalledSpeaker.m_UserInfoName);
                                }
                                else
                                {
                                    genericConnexion.p_genericCalledSpeaker.m_needUpdate = false;
                                }
                            }
                            if (needUpdate)
                            {
                                // Display prefixes are refreshed only when at least one of the two
                                // main speakers was resolved.
                                genericConnexion.updateGenericUser();
                            }
                        }
                    }
                    return;

                }
                catch (Exception e)
                {
                    ClTrace.WriteLine("CGenericConnection()->updateSpeakerInfo->Exception: {0}", e.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// For an incoming queue call that is ringing or in conference, this resolves the first
        /// speaker and the last redirected party and adds the first speaker to m_speakers. It saves
        /// the connection once, the first time a speaker is there and it is not yet saved.
        /// </summary>
        public static void updateQueueSpeakerInfo(CGenericConnection genericConnexion)
        {
            // Unlike updateSpeakerInfo, this method takes no lock on the connection; save takes
            // that lock when it is called below.
            ClTrace.WriteLine("CGenericConnection()->updateQueueSpeakerInfo()->TODO");
            try
            {
                if (genericConnexion != null)
                {


                    // Any other state returns without resolving or saving.
                    if (genericConnexion.m_currentState == EConnectionState.CallStateAlerting || genericConnexion.m_currentState == EConnectionState.CallStateConference)
                    {
                        if (genericConnexion.m_connectionDirection == TWS_Constants.EConnectionDirection.ConnectionDirectionIncoming && genericConnexion.m_queueGuid != null && genericConnexion.m_queueGuid != String.Empty)
                        {
                            // Only checks the format: a malformed queue Guid throws and ends in
                            // the catch, so nothing is resolved or saved.
                            Guid queueGuid = new Guid(genericConnexion.m_queueGuid);

                            // update of the speakers
                            if (genericConnexion.p_genericQueueSpeakers != null && genericConnexion.p_genericQueueSpeakers.Length > 0 && genericConnexion.p_genericQueueSpeakers[0] != null)
                            {
                                // The queue copy's flag is cleared before the lookup, so a failing
                                // Resolve does not leave it set.
                                genericConnexion.p_genericQueueSpeakers[0].m_needUpdate = false;
                                ClTrace.WriteLine("UpdateQueueSpeaker Send: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericQueueSpeakers[0].m_rawUserNumber);
                                // The queue copy decides whether this branch runs, but the contact
                                // resolved is the ordinary speaker 0, when there is one.
                                CContact cp = genericConnexion.p_genericSpeakers != null && genericConnexion.p_genericSpeakers.Length > 0 ? genericConnexion.p_genericSpeakers[0] : null;
                                if (cp != null)
                                    CContext.Controllers.Contacts.Resolve(ref cp, genericConnexion.p_genericSpeakers[0].m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);

                                if (cp != null && cp.PersonGuid == null)
                                {
                                    cp.PersonGuid = System.Guid.NewGuid().ToString();
                                    cp.Guid = cp.PersonGuid;
                                    if (!string.IsNullOrWhiteSpace(genericConnexion.p_genericSpeakers[0].m_PbxName))
                                    {
                                        cp.Lastname = genericConnexion.p_genericSpeakers[0].m_PbxName;
                                    }
                                    else
                                    {
                                        cp.Lastname = string.Empty;
                                        cp.Firstname = string.Empty;
                                        cp.Company = string.Empty;
                                    }
                                    CContactInfo ci = new CContactInfo();
                                    if (genericConnexion.p_genericSpeakers[0].m_IsRedList)
                                    {
                                        ci.RedList = "Y";
                                        ci.Value = "*";
                                        ci.RawValue = "*";
                                        genericConnexion.p_genericSpeakers[0].m_publicUserNumber = "*";
                                    }
                                    else
                                    {
                                        ci.Value = genericConnexion.p_genericSpeakers[0].m_publicUserNumber;
                                        ci.RawValue = genericConnexion.p_genericSpeakers[0].m_publicUserNumber;
                                    }
                                    ci.Type = EContactInfoType.ContactInfoPhoneWork;
                                    if (cp.Phones == null)
                                    {
                                        cp.Phones = new List<CContactInfo>();
                                    }
                                    cp.Phones.Add(ci);
                                }
                                // The main slot's flag is cleared too, so updateSpeakerInfo does
                                // not resolve it again until the flag is raised. This branch adds
                                // the speaker record further below rather than through
                                // updateSpeakerCallLog.
                                if (cp != null)
                                {
                                    genericConnexion.p_genericSpeakers[0].m_needUpdate = false;
                                    genericConnexion.p_genericSpeakers[0].m_UserInfoName = getUserInfoName(genericConnexion.p_genericSpeakers[0]);
                                }

                                ClTrace.WriteLine("UpdateQueueSpeaker Return: {0}-{1}-{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericQueueSpeakers[0].m_rawUserNumber ?? "", genericConnexion.p_genericQueueSpeakers[0].m_UserInfoName ?? "");
                            }
                            else
                            {
                                // Clearing the flag first keeps a later updateSpeakerInfo pass
                                // from resolving the party.
                                if (genericConnexion.p_genericSpeakers != null && genericConnexion.p_genericSpeakers.Length > 0 && genericConnexion.p_genericSpeakers[0] != null)
                                {
                                    genericConnexion.p_genericSpeakers[0].m_needUpdate = false;
                                }

                                // With no queue copy for slot 0, the first speaker is stored as
                                // anonymous, the same way as in updateSpeakerInfo.
                                CContact gs = genericConnexion.p_genericSpeakers != null && genericConnexion.p_genericSpeakers.Length > 0 ? genericConnexion.p_genericSpeakers[0] : null;
                                CContactInfo ci = new CContactInfo();
                                ci.RedList = "N";
                                ci.Value = "*";
                                ci.RawValue = "*";
                                if (gs != null)
                                {
                                    genericConnexion.p_genericSpeakers[0].m_publicUserNumber = "*";
                                    gs.PersonGuid = System.Guid.NewGuid().ToString();
                                    gs.Guid = gs.PersonGuid;
                                    gs.Lastname = "****";
                                    if (gs.Phones == null)
                                    {
                                        gs.Phones = new List<CContactInfo>();
                                    }
                                    gs.Phones.Add(ci);
                                }
                            }

                            if (genericConnexion.m_speakers == null) genericConnexion.m_speakers = new List<CSpeaker>();
                            // getGenericSpeaker(0) is the same slot handled above, so the record
                            // carries the names and person Guid just set.
                            if (genericConnexion.getGenericSpeaker(0) != null)
                            {
                                // A speaker is appended on every pass that reaches this point, so
                                // repeated alerting or conference events can add more than one
                                // entry for the same party.
                                var spk = getSpeakerFromContact(genericConnexion.getGenericSpeaker(0), genericConnexion);
                                if (spk != null)
                                    genericConnexion.m_speakers.Add(spk);
                            }
                            if (genericConnexion.p_genericLastRedirectedSpeaker != null)
                            {
                                // Unlike updateSpeakerInfo, this resolves the last redirected
                                // party whenever it exists, flagged or not, and leaves its display
                                // name unchanged.
                                genericConnexion.p_genericLastRedirectedSpeaker.m_needUpdate = false;
                                ClTrace.WriteLine("UpdateQueueLastRedirectedSpeaker SendLastRedirectedSpeaker: {0}-{1}", genericConnexion.m_deviceNumber, genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber);
                                CContact gs = genericConnexion.p_genericLastRedirectedSpeaker;
                                CContext.Controllers.Contacts.Resolve(ref gs, genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);
                                if (gs != null && gs.PersonGuid == null)
                                {
                                    gs.PersonGuid = System.Guid.NewGuid().ToString();
                                    gs.Guid = gs.PersonGuid;
                                    if (!string.IsNullOrWhiteSpace(genericConnexion.p_genericLastRedirectedSpeaker.m_PbxName))
                                    {
                                        gs.Lastname = genericConnexion.p_genericLastRedirectedSpeaker.m_PbxName;
                                    }
                                    else
                                    {
                                        gs.Lastname = string.Empty;
                                        gs.Firstname = string.Empty;
                                        gs.Company = string.Empty;
                                    }
                                    CContactInfo ci = new CContactInfo();
                                    if (genericConnexion.p_genericLastRedirectedSpeaker.m_IsRedList)
                                    {
                                        ci.RedList = "Y";
                                        ci.Value = "*";
                                        ci.RawValue = "*";
                                        genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber = "*";
                                    }
                                    else
                                    {
                                        ci.Value = genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber;
                                        ci.RawValue = genericConnexion.p_genericLastRedirectedSpeaker.m_publicUserNumber;
                                    }
                                    ci.Type = EContactInfoType.ContactInfoPhoneWork;
                                    if (gs.Phones == null)
                                    {
                                        gs.Phones = new List<CContactInfo>();
                                    }
                                    gs.Phones.Add(ci);
                                }
                                ClTrace.WriteLine("UpdateLastRedirectedSpeaker Return: {0}-{1}-{2}", genericConnexion.m_deviceNumber, genericConnexion.p_genericLastRedirectedSpeaker.m_rawUserNumber ?? "", genericConnexion.p_genericLastRedirectedSpeaker.m_UserInfoName ?? "");
                            }
                            // When m_doc.Call is still null, the save below creates the call and
                            // stores the document open, with no history record, notification or
                            // mail; those come from a later save. Passing sendMail as false keeps
                            // this path from mailing.
                            CLogger.Debug("({0})-> param: connId={1} state={2} isSaved={3}", genericConnexion?.m_deviceNumber ?? "", genericConnexion?.m_connectionId ?? "", genericConnexion?.m_currentState.ToString() ?? "", genericConnexion?.m_IsSaved ?? false);
                            // Saves only once per connection. save() sets m_IsSaved before
                            // writing.
                            if (genericConnexion.m_speakers.Count >= 1 && genericConnexion.m_speakers[0] != null && !genericConnexion.m_IsSaved)
                                save(genericConnexion, false);
                        }
                    }
                    
                }
            }
            catch (Exception e)
            {
                ClTrace.WriteLine("CGenericConnection()->updateSpeakerInfo->Exception: {0}", e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Counts from the start of the month: day-of-month, hour, minute and second. Example: the
        /// 3rd at 01:00:05 gives 262805.
        /// </summary>
        private static int convertInSecond(DateTime dt)
        {
            return dt.Second + dt.Minute * 60 + dt.Hour * 3600 + dt.Day * 24 * 3600;
        }

        /// <summary>
        /// Whole seconds of a span. Fractions are dropped and all parts share the sign of the span.
        /// Example: 1 day 2:03:04 gives 93784.
        /// </summary>
        private static int convertInSecond(TimeSpan ts)
        {
            // Example: a span of -00:01:30.5 gives -90.
            return ts.Seconds + ts.Minutes * 60 + ts.Hours * 3600 + ts.Days * 24 * 3600;
        }
        /// <summary>
        /// Stores the call document and, on a later save of the same document, its history record.
        /// That record is also copied to the external ODBC database and the export. For unanswered
        /// incoming calls (IncomingCall 0) it bumps the missed-call notification, and it can e-mail the
        /// user. Nothing is stored without a first party and at least one collected speaker.
        /// </summary>
        public static void save(CGenericConnection genericConnexion, bool sendMail)
        {
            // No first party means nothing is stored and m_IsSaved stays false.
            if (genericConnexion.m_Users[0] == null)
                return;
            // A first party hidden as "*" that is not red-listed is the anonymous case set in
            // updateSpeakerInfo. In the outgoing direction such calls are not stored.
            if (genericConnexion.m_connectionDirection == EConnectionDirection.ConnectionDirectionOutgoing && genericConnexion.m_Users[0].m_publicUserNumber == "*" && genericConnexion.m_Users[0].m_IsRedList == false)
                return;
            // Like the checks above, this return leaves m_IsSaved false, so updateQueueSpeakerInfo
            // may try again on a later event.
            if (genericConnexion.m_speakers.Count == 0)
                return;
            lock (genericConnexion)
            {
                // Filled by one of the two branches below: a new call on the first save, or the
                // document's call on later ones.
                CCall call = null;
                {
                    // The flag is raised before any database work, so if a step below throws,
                    // updateQueueSpeakerInfo will not try to save this connection again.
                    genericConnexion.m_IsSaved = true;
                    CLogger.Debug("Conn({0})-> m_IsSaved set true: connId={1} state={2} call==null?={3}", genericConnexion?.m_deviceNumber ?? "", genericConnexion?.m_connectionId ?? "", genericConnexion?.m_currentState.ToString() ?? "", genericConnexion?.m_doc.Call == null);
                    // On the first save there is no call yet: a new call is created and the
                    // document is marked open. A later save reloads the stored document by Guid,
                    // reuses its call and marks it closed. Only a closed document gets a history
                    // record, a notification or a mail.
                    if (genericConnexion.m_doc.Call == null)
                    {
                        // The call gets its own new Guid, distinct from m_callLogId and the
                        // document Guid; the history's CallId uses it.
                        call = new CCall();
                        call.Device = genericConnexion.m_deviceNumber;
                        call.Guid = Guid.NewGuid().ToString();
                        call.UserGuid = genericConnexion.m_userGuid;
                        call.UserName = "";
                        
                        // IsOpen true keeps this pass from writing history, a notification or a
                        // mail.
                        genericConnexion.m_doc.IsOpen = true;
            
                    }
                    else
                    {
                        // A document the first save never stored is closed from the one in memory.
                        genericConnexion.m_doc = CContext.Database.Queryable<CDocument>().Where(t => t.Guid == genericConnexion.m_doc.Guid).FirstOrDefault() ?? genericConnexion.m_doc;
                        call = genericConnexion.m_doc.Call;
                        // Closing happens on the second and each later save, and each closing save
                        // writes another history row.
                        genericConnexion.m_doc.IsOpen = false;
                    }
                    call.IncomingCall = (int)genericConnexion.m_connectionDirection;
                    // Equal stamps mean the call was never answered (see the m_currentState
                    // setter).
                    if (genericConnexion.m_timeEnd == genericConnexion.m_timeStart1)
                    {
                        // Success 0, together with IncomingCall 0 and a closed document, triggers
                        // the missed-call notification and mail below.
                        call.Success = 0;
                    }
                    else
                    {
                        call.Success = 1;
                    }
                    // The times are copied on every save, so the closing save overwrites the ones
                    // stored while the document was open.
                    call.TimeStart = genericConnexion.m_timeStart;
                    call.TimeStart1 = genericConnexion.m_timeStart1;
                    call.TimeEnd = genericConnexion.m_timeEnd;
                    // A forwarded party only becomes an extra speaker when the call came through a
                    // queue.
                    if (genericConnexion.genericForwardedUser != null && !String.IsNullOrWhiteSpace(genericConnexion.m_queueGuid))
                    {
                        // Unlike the update methods, there is no generated-Guid fallback here. If
                        // Resolve finds no person, getSpeakerFromContact returns null and no
                        // forwarded speaker is added. Each save that reaches this point appends
                        // another forwarded record, so an open save and a closing save add two.
                        CContact gs = genericConnexion.genericForwardedUser;
                        CContext.Controllers.Contacts.Resolve(ref gs, genericConnexion.genericForwardedUser.m_publicUserNumber, genericConnexion.m_userGuid, genericConnexion.m_domainGuid);

                        CSpeaker cs = getSpeakerFromContact(genericConnexion.genericForwardedUser, genericConnexion);
                        if (cs != null)
                        {
                            // The cause set from the call state is overwritten, so the record
                            // marks a forward.
                            cs.Cause = ESpeakerCause.PreCallForward;
                            genericConnexion.m_speakers.Add(cs);
                        }
                    }
                    // The call keeps a reference to the connection's speaker list, not a copy, so
                    // later additions to m_speakers also show up in call.Speakers.
                    call.Speakers = genericConnexion.m_speakers;
                    // Picks the speaker whose details label the document and the history record.
                    // Speakers whose phone has at least 7 characters go to
                    // indexInternalCorrespondant; shorter ones go to indexCorrespondent. In each
                    // group a PreCallPicked speaker ends the search, and otherwise the last
                    // PreCallWaiting one is kept. A match in the 7+ group wins. With no match at
                    // all, speaker 0 is used. Example: speakers [waiting "201", picked
                    // "0612345678"] give index 1.
                    int i = 0;
                    int indexCorrespondent = 0;
                    int indexInternalCorrespondant = -1;
                    int indexCallToExport = -1; 
                    // Example: speakers [waiting "201", waiting "305"] set indexCorrespondent to
                    // 1, the last waiting one, and find no internal match, so index 1 is exported.
                    for (i = 0; call.Speakers != null && i < call.Speakers.Count; i++)
                    {
                        // Phone must not be null here. The list is built by getSpeakerFromContact,
                        // which copies m_publicUserNumber.
                        if (call.Speakers[i].Phone.Length >= 7) 
                        {
                            if (call.Speakers[i].Cause == ESpeakerCause.PreCallWaiting)
                            {
                                indexInternalCorrespondant = i;
                            }
                            else if (call.Speakers[i].Cause == ESpeakerCause.PreCallPicked)
                            {
                                indexInternalCorrespondant = i;
                                break;
                            }    
                        }
                        else
                        {         
                            if (call.Speakers[i].Cause == ESpeakerCause.PreCallWaiting)
                            {
                                indexCorrespondent = i;
                            }
                            else if (call.Speakers[i].Cause == ESpeakerCause.PreCallPicked)
                            {
                                indexCorrespondent = i; 
                                break;
                            }    
                        }
                    }
                    if (indexInternalCorrespondant > -1)
                    {
                        indexCallToExport = indexInternalCorrespondant;
                    }
                    else
                    {
                        // Example: speakers that all have short phones and are neither waiting nor
                        // picked leave indexCorrespondent at 0, so speaker 0 is exported.
                        indexCallToExport = indexCorrespondent;
                    }

                    // indexCallToExport is never below 0 at this point, because indexCorrespondent
                    // starts at 0. The list must therefore hold at least one speaker, which the
                    // early return on an empty m_speakers guarantees.
                    if (call.Speakers != null && call.Speakers[indexCallToExport] != null)
                    {
                        // These To fields are rewritten on every save, so the closing save can
                        // label the document with a speaker added after it was opened.
                        genericConnexion.m_doc.ToGuid = call.Speakers[indexCallToExport].PersonGuid;
                        genericConnexion.m_doc.ToFirstName = call.Speakers[indexCallToExport].Firstname;
                        genericConnexion.m_doc.ToLastName = call.Speakers[indexCallToExport].Lastname;
                        genericConnexion.m_doc.ToPicture = call.Speakers[indexCallToExport].Picture;
                        genericConnexion.m_doc.ToPhone = call.Speakers[indexCallToExport].Phone;
                    }
                    // Once the call is attached, m_doc.Call is no longer null, so the next save
                    // takes the reload-and-close path.
                    genericConnexion.m_doc.Call = call;


                    // The document is stored before the history row, open or closed. An exception
                    // here leaves save with the history unwritten and m_IsSaved already true.
                    CContext.Database.Save<CDocument>(genericConnexion.m_doc);

                    // #SYM29449 make call open open not populating the table of calls
                    if (!genericConnexion.m_doc.IsOpen)
                    {
                        // InternalCall starts at 0 and is set again from the phone length below;
                        // DirectionCall stays 0.
                        CCallHistory callHistory = new CCallHistory();
                        callHistory.CallId = call.Guid;
                        callHistory.IncomingCall = call.IncomingCall;
                        callHistory.InternalCall = 0;
                        callHistory.DirectionCall = 0;

                        callHistory.Success = call.Success;
                        callHistory.TimeStart = call.TimeStart;
                        callHistory.TimeStart1 = call.TimeStart1;
                        callHistory.TimeEnd = call.TimeEnd;
                        // Durations are whole seconds; fractions are dropped. Example: start
                        // 10:00:00.4 and end 10:01:05.9 give 65.
                        callHistory.TimeTotal = convertInSecond(callHistory.TimeEnd - callHistory.TimeStart);
                        // Example: ringing at 10:00:00, an answer at 10:00:12 and an end at
                        // 10:03:12 give TimeTotal 192, TimeRinging 12 and TimeSpeaking 180.
                        callHistory.TimeRinging = convertInSecond(callHistory.TimeStart1 - callHistory.TimeStart);
                        callHistory.TimeSpeaking = convertInSecond(callHistory.TimeEnd - callHistory.TimeStart1);

                        // Year, month, day and hour all come from the ring start, which the setter
                        // stamps in local time with DateTime.Now.
                        callHistory.CallYear = callHistory.TimeStart.Year;
                        callHistory.CallMonth = callHistory.TimeStart.Month;
                        callHistory.CallDay = callHistory.TimeStart.Day;
                        // Despite the field name, this stores DayOfWeek, 0 for Sunday to 6 for
                        // Saturday.
                        callHistory.CallDayOfMonth = (int)callHistory.TimeStart.DayOfWeek;
                        callHistory.CallHour = callHistory.TimeStart.Hour;
                        callHistory.N = 1;
                        // The history row belongs to the call's user, taken from the call created
                        // on the first save.
                        callHistory.UserGuid = call.UserGuid;
                        if (indexCallToExport != -1)
                        {
                            // Without a resolved person, the phone number stands in as the contact
                            // key.
                            callHistory.ContactGuid = call.Speakers[indexCallToExport].PersonGuid;
                            if (string.IsNullOrEmpty(callHistory.ContactGuid)) // s on a pas de personne on prend le numéro
                                callHistory.ContactGuid = call.Speakers[indexCallToExport].Phone;
                            callHistory.ContactFirstName = call.Speakers[indexCallToExport].Firstname;
                            callHistory.ContactLastName = call.Speakers[indexCallToExport].Lastname;
                            callHistory.ContactCompanyName = call.Speakers[indexCallToExport].Company;
                            callHistory.ContactPhoneNumber = call.Speakers[indexCallToExport].Phone;
                            // For records built by getSpeakerFromContact, this is the text
                            // "SpeakerTo".
                            callHistory.ContactPhoneType = call.Speakers[indexCallToExport].Type.ToString();
                        }

                        // The device columns take each party's public number as stored. The
                        // alerting, calling, answering, forwarded and last-redirected call-log
                        // entries are never resolved in this class, so no red-list masking applies
                        // to them.
                        if (genericConnexion.p_genericAlertingSpeakerCallLog != null)
                        {
                            callHistory.AlertingDevice = genericConnexion.p_genericAlertingSpeakerCallLog.m_publicUserNumber;
                        }
                        if (genericConnexion.p_genericCallingSpeakerCallLog != null)
                        {
                            callHistory.CallingDevice = genericConnexion.p_genericCallingSpeakerCallLog.m_publicUserNumber;
                        }
                        if (genericConnexion.p_genericCalledSpeakerCallLog != null)
                        {
                            callHistory.CalledDevice = genericConnexion.p_genericCalledSpeakerCallLog.m_publicUserNumber;
                        }
                        if (genericConnexion.p_genericAnsweringSpeakerCallLog != null)
                        {
                            callHistory.AnsweringDevice = genericConnexion.p_genericAnsweringSpeakerCallLog.m_publicUserNumber;
                        }
                        if (genericConnexion.p_genericForwardedSpeakerCallLog != null)
                        {
                            // The last-redirected device is assigned after the forwarded one, so
                            // when both exist the last-redirected number is the one stored.
                            callHistory.LastRedirectionDevice = genericConnexion.p_genericForwardedSpeakerCallLog.m_publicUserNumber;
                        }
                        if (genericConnexion.p_genericLastRedirectedSpeakerCallLog != null)
                        {
                            callHistory.LastRedirectionDevice = genericConnexion.p_genericLastRedirectedSpeakerCallLog.m_publicUserNumber;
                        }
                        // Numbers longer than 9 characters are flagged with InternalCall = 1.
                        // ContactPhoneNumber is always set above, because indexCallToExport is
                        // never -1.
                        if (callHistory.ContactPhoneNumber.Length > 9)
                        {
                            // Example: a 10-character number gives 1, and a 9-character one gives
                            // 0.
                            callHistory.InternalCall = 1;
                        }
                        else
                        {
                            callHistory.InternalCall = 0;
                        }
                        // Stored before the external copy and the export, so those two run only
                        // after the local row exists.
                        CContext.Database.Save<CCallHistory>(callHistory);

                        // The external copy runs after the local history row is stored. A failure
                        // there is logged inside saveToExternalDB and does not undo the local
                        // save.
                        saveToExternalDB(genericConnexion, callHistory);

                        // An exception from the export is not caught here. It leaves save after
                        // the document and history are already stored, and before the notification
                        // and mail steps.
                        CGenericExportCallLog.Instance.Export(callHistory, genericConnexion);
                        
                    }
                    // si on a pas de reponses 
                    if (!genericConnexion.m_doc.IsOpen && call.Success == 0 && call.IncomingCall == 0)
                    {
                        // One notification per owner and action type serves as a running
                        // missed-call counter. Example: a stored Parameter of "3" becomes "4", and
                        // Summary shows the same text.
                        CNotification notification = CContext.Database.Queryable<CNotification>().Where(n => n.OwnerGuid == genericConnexion.m_doc.OwnerGuid && n.ActionType == EActionType.CALL).FirstOrDefault();
                        if (notification == null)
                        {
                            notification = new CNotification();
                            notification.Acls = new List<string>();
                            notification.Acls.Add(genericConnexion.m_doc.OwnerGuid);
                            notification.ActionType = EActionType.CALL;
                            notification.CreatedAt = DateTime.Now;
                            // A new counter starts at "1", under an id built from the owner Guid.
                            notification.NotifGuid = "PBXCALL" + "-" + genericConnexion.m_doc.OwnerGuid;
                            notification.OwnerGuid = genericConnexion.m_doc.OwnerGuid;
                            notification.Parameter = "1";
                            notification.Summary = notification.Parameter;
                        }
                        else
                        {
                            // Convert.ToInt32 throws if Parameter is not numeric. That exception
                            // is not caught here.
                            int missedCallCount = Convert.ToInt32(notification.Parameter);
                            // The count is stored back as text, and CreatedAt moves to now.
                            notification.Parameter = (missedCallCount + 1).ToString();
                            notification.Summary = notification.Parameter;
                            notification.CreatedAt = DateTime.Now;
                        }
                        // Sent for both a new and an updated counter.
                        CContext.Controllers.Notifications.SendNotification(notification, true);
                     }
                    //On envoie un ou plusieurs mails (selon paramétrage) si on a pas de réponses
                    if (sendMail)
                    {
                        ClTrace.WriteLine("genericConnexion.m_doc.IsOpen: " + genericConnexion.m_doc.IsOpen.ToString() + " - conversation.Success: " + call.Success + " - conversation.IncomingCall: " + call.IncomingCall.ToString());
                        // The mail follows the same unanswered rule as the notification. It also
                        // needs the user's "NotificationNoAnswerCall" setting, and the first party
                        // must not be one of the domain's media devices. With
                        // "NotificationNoAnsExternalOnly" set, the number must also be external by
                        // the dialling plan. Mail errors are logged and do not fail the save.
                        if (!genericConnexion.m_doc.IsOpen && call.Success == 0 && call.IncomingCall == 0)
                        {
                            try
                            {
                                // Both mail settings are read per user with false as the default,
                                // so the mail is off unless it is enabled.
                                var bSendMailNoAnswerCall = CContext.Controllers.Parameters.GetValue<bool>("NotificationNoAnswerCall", false, genericConnexion.m_userGuid, null);
                                // The media-device check can wait up to 3 seconds for the device
                                // list the first time a domain is seen.
                                if (bSendMailNoAnswerCall && !IsDeviceNumberInMediaDevicesList(genericConnexion.m_domainGuid, genericConnexion.m_Users[0].m_publicUserNumber))
                                {
                                    var bSendMailExternalOnly = CContext.Controllers.Parameters.GetValue<bool>("NotificationNoAnsExternalOnly", false, genericConnexion.m_userGuid, null);
                                    // With the external-only setting off, || short-circuits and
                                    // the dialling-plan check is skipped.
                                    if (!bSendMailExternalOnly || CContext.Controllers.DialingPlan.IsNumberExternal(genericConnexion.m_domainGuid, genericConnexion.m_Users[0].m_publicUserNumber))
                                    {
                                        // The mail uses slot 0's person Guid, display text and
                                        // public number, and the ring start time.
                                        CContext.Controllers.Actions.SendEmailForNoAnswerCall(genericConnexion.m_userGuid, genericConnexion.m_Users[0].PersonGuid, genericConnexion.m_Users[0].m_UserInfoDisplay, genericConnexion.m_Users[0].m_publicUserNumber, genericConnexion.m_timeStart);
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                ClTrace.WriteLine("Exception - save() - CGenericConnection - sendEmail error : " + ex.Message);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Drops the remainder below the given span. Example: 12:00:05.750 with one second becomes
        /// 12:00:05. A zero span returns the input unchanged, which also avoids dividing by zero in
        /// the modulo.
        /// </summary>
        public DateTime Truncate(DateTime dateTime, TimeSpan timeSpan)
        {
            if (timeSpan == TimeSpan.Zero) return dateTime;
            // The remainder is taken on raw ticks, and AddTicks keeps the DateTime's Kind.
            // Example: a 15-minute span turns 10:47:30 into 10:45:00.
            return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }

        /// <summary>
        /// Inserts one history row into an optional per-domain ODBC database. It does nothing when
        /// no connection string is configured, or when the configured table name fails
        /// IsSafeSqlIdentifier. Every error is logged and swallowed.
        /// </summary>
        public static void saveToExternalDB(CGenericConnection genericConnection, CCallHistory callHistory)
        {
            // Declared outside the try, so the catch can log the SQL text and the finally can
            // release the command and connection.
            string sqlcmd = String.Empty;
            string sqlparam = String.Empty;
            OdbcCommand odbcCommand = null;
            OdbcConnection odbcConexion = null;
            OdbcParameter odbcParameter = null;
            // The lock is on the history object passed in; save passes one it has just created.
            lock (callHistory)
            {
                try
                {
                    
                    ClTrace.WriteLine("CallsHistoryInsertToExternalDB : {0} - {1} - {2}", callHistory.Guid, callHistory.UserGuid, callHistory.Success);
                    int nb;

                    // All four settings are read per domain. The defaults leave the copy off, with
                    // no custom or user columns.
                    string odbcConString = CContext.Controllers.Parameters.GetValue<string>("CallLog-ExternalODBC", "", genericConnection.m_domainGuid, null);
                    string strCallsHistoryTable = CContext.Controllers.Parameters.GetValue<string>("CallLog-ExternalODBCTable", "", genericConnection.m_domainGuid, null);
                    bool bUseCustoms = CContext.Controllers.Parameters.GetValue<bool>("CallLog-ExternalODBCCustoms", false, genericConnection.m_domainGuid, null);
                    bool bUseUserInfos = CContext.Controllers.Parameters.GetValue<bool>("CallLog-ExternalODBCUserInfos", false, genericConnection.m_domainGuid, null);

                    // A blank setting falls back to the table "CallsHistory". The name is pasted
                    // into the SQL text, so it must pass the identifier check below.
                    strCallsHistoryTable = string.IsNullOrEmpty(strCallsHistoryTable.Trim()) ? "CallsHistory" : strCallsHistoryTable;
                    // A failing name ends the method before any connection is opened.
                    if (!IsSafeSqlIdentifier(strCallsHistoryTable))
                    {
                        ClTrace.WriteLine("CallsHistoryInsertToExternalDB invalid table name");
                        return;
                    }
                    // Without a connection string, the method returns before any connection
                    // exists, so the finally has nothing to close.
                    if (!String.IsNullOrWhiteSpace(odbcConString))
                    {
                        odbcConexion = new OdbcConnection(odbcConString);
                    }
                    else
                    {
                        return;
                    }
                    // A failure to open ends in the catch, which logs an empty SQL text because
                    // none has been built yet.
                    odbcConexion.Open();

                    odbcCommand = new OdbcCommand();
                    odbcCommand.Connection = odbcConexion;

                    // Columns, OdbcParameters and nb must grow together. ODBC binds "?"
                    // placeholders by position, not by name, so each column is added in the same
                    // order as its parameter, and nb "?" marks are emitted later. Example: CallId,
                    // Device and Success give "Insert into CallsHistory ( CallId, Device, Success)
                    // values (?,?,?)".
                    nb = 0;
                    // Only the table name and the column names enter the SQL text; each value
                    // travels as a bound parameter.
                    sqlcmd = "Insert into " + strCallsHistoryTable + " (";
                    // sqlparam only builds readable text for the error log. It is never executed.
                    sqlparam = "InsertParam (";
                    // A value is skipped here only when it equals the empty string; the later
                    // string columns also skip null and blank values.
                    if (callHistory.CallId != string.Empty)
                    {
                        sqlcmd += " CallId,";
                        sqlparam += " " + callHistory.CallId + ",";
                        // The parameter name is only a label; its position in the collection is
                        // what ties it to its column.
                        odbcParameter = new OdbcParameter("CallId", OdbcType.Char);
                        odbcParameter.Value = callHistory.CallId;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (genericConnection.m_deviceNumber != string.Empty)
                    {
                        sqlcmd += " Device,";
                        sqlparam += " " + genericConnection.m_deviceNumber + ",";
                        odbcParameter = new OdbcParameter("Device", OdbcType.Char);
                        odbcParameter.Value = genericConnection.m_deviceNumber;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (genericConnection.m_connectionId != string.Empty)
                    {
                        sqlcmd += " CallCrossRef,";
                        sqlparam += " " + genericConnection.m_connectionId + ",";
                        odbcParameter = new OdbcParameter("CallCrossRef", OdbcType.Char);
                        odbcParameter.Value = genericConnection.m_connectionId;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrEmpty(genericConnection.connectionRoot))
                    {
                        sqlcmd += " RootCallCrossRef,";
                        sqlparam += " " + genericConnection.connectionRoot + ",";
                        odbcParameter = new OdbcParameter("RootCallCrossRef", OdbcType.Char);
                        odbcParameter.Value = genericConnection.connectionRoot;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    // int.MaxValue and DateTime.MaxValue mark a value as unset. Such columns are
                    // left out of the insert.
                    if (callHistory.Success != int.MaxValue)
                    {
                        sqlcmd += " Success,";
                        sqlparam += " " + callHistory.Success + ",";
                        odbcParameter = new OdbcParameter("Success", OdbcType.Int);
                        odbcParameter.Value = callHistory.Success;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.IncomingCall != int.MaxValue)
                    {
                        sqlcmd += " InOut,";
                        sqlparam += " " + callHistory.IncomingCall + ",";
                        odbcParameter = new OdbcParameter("InOut", OdbcType.Int);
                        odbcParameter.Value = callHistory.IncomingCall;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.InternalCall != int.MaxValue)
                    {
                        sqlcmd += " InternalCall,";
                        sqlparam += " " + callHistory.InternalCall + ",";
                        odbcParameter = new OdbcParameter("InternalCall", OdbcType.Int);
                        odbcParameter.Value = callHistory.InternalCall;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.TimeStart != DateTime.MaxValue)
                    {
                        sqlcmd += " TimeStart,";
                        // Times go out with whole-second precision, so 10:00:05.750 is written as
                        // 10:00:05.
                        sqlparam += " " + genericConnection.Truncate(callHistory.TimeStart, TimeSpan.FromSeconds(1)) + ",";
                        odbcParameter = new OdbcParameter("TimeStart", OdbcType.DateTime);
                        // The parameter carries the truncated value, and the log text shows the
                        // same truncated time.
                        odbcParameter.Value = genericConnection.Truncate(callHistory.TimeStart, TimeSpan.FromSeconds(1));
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.TimeStart1 != DateTime.MaxValue)
                    {
                        sqlcmd += " TimeStart1,";
                        sqlparam += " " + genericConnection.Truncate(callHistory.TimeStart1, TimeSpan.FromSeconds(1)) + ",";
                        odbcParameter = new OdbcParameter("TimeStart1", OdbcType.DateTime);
                        odbcParameter.Value = genericConnection.Truncate(callHistory.TimeStart1, TimeSpan.FromSeconds(1));
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.TimeEnd != DateTime.MaxValue)
                    {
                        sqlcmd += " TimeEnd,";
                        sqlparam += " " + genericConnection.Truncate(callHistory.TimeEnd, TimeSpan.FromSeconds(1)) + ",";
                        odbcParameter = new OdbcParameter("TimeEnd", OdbcType.DateTime);
                        odbcParameter.Value = genericConnection.Truncate(callHistory.TimeEnd, TimeSpan.FromSeconds(1));
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }

                    if (callHistory.TimeTotal != int.MaxValue)
                    {
                        sqlcmd += " TimeTotal,";
                        sqlparam += " " + callHistory.TimeTotal + ",";
                        odbcParameter = new OdbcParameter("TimeTotal", OdbcType.Int);
                        odbcParameter.Value = callHistory.TimeTotal;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.TimeRinging != int.MaxValue)
                    {
                        sqlcmd += " TimeRinging,";
                        sqlparam += " " + callHistory.TimeRinging + ",";
                        odbcParameter = new OdbcParameter("TimeRinging", OdbcType.Int);
                        odbcParameter.Value = callHistory.TimeRinging;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.TimeSpeaking != int.MaxValue)
                    {
                        sqlcmd += " TimeSpeaking,";
                        sqlparam += " " + callHistory.TimeSpeaking + ",";
                        odbcParameter = new OdbcParameter("TimeSpeaking", OdbcType.Int);
                        odbcParameter.Value = callHistory.TimeSpeaking;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.CallYear != int.MaxValue)
                    {
                        sqlcmd += " CallYear,";
                        sqlparam += " " + callHistory.CallYear + ",";
                        odbcParameter = new OdbcParameter("CallYear", OdbcType.Int);
                        odbcParameter.Value = callHistory.CallYear;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.CallMonth != int.MaxValue)
                    {
                        sqlcmd += " CallMonth,";
                        sqlparam += " " + callHistory.CallMonth + ",";
                        odbcParameter = new OdbcParameter("CallMonth", OdbcType.Int);
                        odbcParameter.Value = callHistory.CallMonth;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.CallDay != int.MaxValue)
                    {
                        sqlcmd += " CallDay,";
                        sqlparam += " " + callHistory.CallDay + ",";
                        odbcParameter = new OdbcParameter("CallDay", OdbcType.Int);
                        odbcParameter.Value = callHistory.CallDay;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.CallDayOfMonth != int.MaxValue)
                    {
                        sqlcmd += " CallDayOfMonth,";
                        sqlparam += " " + callHistory.CallDayOfMonth + ",";
                        odbcParameter = new OdbcParameter("CallDayOfMonth", OdbcType.Int);
                        odbcParameter.Value = callHistory.CallDayOfMonth;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (callHistory.CallHour != int.MaxValue)
                    {
                        sqlcmd += " CallHour,";
                        sqlparam += " " + callHistory.CallHour + ",";
                        odbcParameter = new OdbcParameter("CallHour", OdbcType.Int);
                        odbcParameter.Value = callHistory.CallHour;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    // From here on, string columns are skipped when they are null, empty or only
                    // white space.
                    if (!string.IsNullOrWhiteSpace(callHistory.UserGuid))
                    {
                        sqlcmd += " UserGuid,";
                        sqlparam += " " + callHistory.UserGuid + ",";
                        odbcParameter = new OdbcParameter("UserGuid", OdbcType.Char);
                        odbcParameter.Value = callHistory.UserGuid;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.ContactGuid))
                    {
                        sqlcmd += " ContactGuid,";
                        sqlparam += " " + callHistory.ContactGuid + ",";
                        odbcParameter = new OdbcParameter("ContactGuid", OdbcType.Char);
                        odbcParameter.Value = callHistory.ContactGuid;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.ContactLastName))
                    {
                        sqlcmd += " ContactLastName,";
                        sqlparam += " " + callHistory.ContactLastName + ",";
                        odbcParameter = new OdbcParameter("ContactLastName", OdbcType.Char);
                        odbcParameter.Value = callHistory.ContactLastName;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.ContactFirstName))
                    {
                        sqlcmd += " ContactFirstName,";
                        sqlparam += " " + callHistory.ContactFirstName + ",";
                        odbcParameter = new OdbcParameter("ContactFirstName", OdbcType.Char);
                        odbcParameter.Value = callHistory.ContactFirstName;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.ContactCompanyName))
                    {
                        sqlcmd += " ContactCompanyName,";
                        sqlparam += " " + callHistory.ContactCompanyName + ",";
                        odbcParameter = new OdbcParameter("ContactCompanyName", OdbcType.Char);
                        odbcParameter.Value = callHistory.ContactCompanyName;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.ContactPhoneNumber))
                    {
                        sqlcmd += " ContactPhoneNumber,";
                        sqlparam += " " + callHistory.ContactPhoneNumber + ",";
                        odbcParameter = new OdbcParameter("ContactPhoneNumber", OdbcType.Char);
                        odbcParameter.Value = callHistory.ContactPhoneNumber;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.AlertingDevice))
                    {
                        sqlcmd += " AlertingDevice,";
                        sqlparam += " " + callHistory.AlertingDevice + ",";
                        odbcParameter = new OdbcParameter("AlertingDevice", OdbcType.Char);
                        odbcParameter.Value = callHistory.AlertingDevice;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.CalledDevice))
                    {
                        sqlcmd += " CalledDevice,";
                        sqlparam += " " + callHistory.CalledDevice + ",";
                        odbcParameter = new OdbcParameter("CalledDevice", OdbcType.Char);
                        odbcParameter.Value = callHistory.CalledDevice;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.CallingDevice))
                    {
                        sqlcmd += " CallingDevice,";
                        sqlparam += " " + callHistory.CallingDevice + ",";
                        odbcParameter = new OdbcParameter("CallingDevice", OdbcType.Char);
                        odbcParameter.Value = callHistory.CallingDevice;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.AnsweringDevice))
                    {
                        sqlcmd += " AnsweringDevice,";
                        sqlparam += " " + callHistory.AnsweringDevice + ",";
                        odbcParameter = new OdbcParameter("AnsweringDevice", OdbcType.Char);
                        odbcParameter.Value = callHistory.AnsweringDevice;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (!string.IsNullOrWhiteSpace(callHistory.LastRedirectionDevice))
                    {
                        sqlcmd += " LastRedirectionDevice,";
                        sqlparam += " " + callHistory.LastRedirectionDevice + ",";
                        odbcParameter = new OdbcParameter("LastRedirectionDevice", OdbcType.Char);
                        odbcParameter.Value = callHistory.LastRedirectionDevice;
                        odbcCommand.Parameters.Add(odbcParameter);
                        nb++;
                    }
                    if (bUseCustoms)
                    {
                        // Extra columns come from the contact's custom fields, with the first
                        // letter of the key capitalised. A key is used only if it passes the
                        // identifier check, because it becomes a column name in the SQL text. Its
                        // value still travels as a bound parameter.
                        CContact[] contacts = CContext.Controllers.Contacts.GetByPerson(callHistory.UserGuid, callHistory.ContactGuid);
                        // Only the first contact returned for the user and contact is used.
                        CContact contact = contacts != null && contacts.Length > 0 ? contacts[0] : null;
                        if (contact != null && contact.Customs != null && contact.Customs.Count > 0)
                        {
                            foreach (CContactInfo cf in contact.Customs)
                            {
                                // Custom fields with an empty value or key, or with a key that
                                // fails the identifier check, are skipped without adding a column.
                                if (!string.IsNullOrWhiteSpace(cf.Value) && !string.IsNullOrWhiteSpace(cf.Key) && IsSafeSqlIdentifier(cf.Key))
                                {
                                    // Example: a custom key "region" becomes the column "Region".
                                    string key = ToUpperCaseFirst(cf.Key);
                                    sqlcmd += " " + key + ",";
                                    sqlparam += " " + cf.Value + ",";
                                    odbcParameter = new OdbcParameter(key, OdbcType.Char);
                                    odbcParameter.Value = cf.Value;
                                    odbcCommand.Parameters.Add(odbcParameter);
                                    nb++;
                                }
                            }
                        }
                    }
                    if (bUseUserInfos)
                    {
                        // UserInfos adds the owning user's own first and last name, looked up as a
                        // contact with the user's Guid.
                        CContact contact = CContext.Database.Queryable<CContact>().FirstOrDefault(c => c.Guid == callHistory.UserGuid);
                        // With no contact for the user Guid, no name columns are added.
                        if (contact != null)
                        {
                            if (!string.IsNullOrWhiteSpace(contact.Firstname))
                            {
                                sqlcmd += " Firstname,";
                                sqlparam += " " + contact.Firstname + ",";
                                odbcParameter = new OdbcParameter("Firstname", OdbcType.Char);
                                odbcParameter.Value = contact.Firstname;
                                odbcCommand.Parameters.Add(odbcParameter);
                                nb++;
                            }
                            if (!string.IsNullOrWhiteSpace(contact.Lastname))
                            {
                                sqlcmd += " Lastname,";
                                sqlparam += " " + contact.Lastname + ",";
                                odbcParameter = new OdbcParameter("Lastname", OdbcType.Char);
                                odbcParameter.Value = contact.Lastname;
                                odbcCommand.Parameters.Add(odbcParameter);
                                nb++;
                            }
                        }
                    }
                    // Removes the trailing comma left by the last column. At least one column is
                    // always present, because Success, InOut and the other int fields are set by
                    // save().
                    sqlcmd = sqlcmd.Substring(0, sqlcmd.Length - 1);
                    sqlcmd += ") ";
                    sqlcmd += "values (";
                    // Example: nb 3 appends "?,?,?,", and the trailing comma is then removed.
                    for (int i = 0; i < nb; i++)
                    {
                        sqlcmd += "?,";
                    }
                    sqlcmd = sqlcmd.Substring(0, sqlcmd.Length - 1);
                    sqlcmd += ")";
                    // The readable copy gets the same closing, so the logged text matches the
                    // command's shape.
                    sqlparam = sqlparam.Substring(0, sqlparam.Length - 1);
                    sqlparam += ") ";
                    odbcCommand.CommandText = sqlcmd;

                    // The number of rows affected is not checked.
                    odbcCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // Errors go to the trace and twice to the event log: once with the exception,
                    // and once with the SQL text and the readable values.
                    ClTrace.WriteLine("CallsHistoryInsertToExternalDB Exception: {0}\n{1}\n{2}", e.Message, e.Source, e.StackTrace);
                    ClTraceEvt.WriteEvt("CallsHistoryInsertToExternalDB Exception: {0}\n{1}\n{2}", EventLogEntryType.Error, e.Message, e.Source, e.StackTrace);
                    ClTraceEvt.WriteEvt("CallsHistoryInsertToExternalDB Exception: {0}\n{1}", EventLogEntryType.Error, sqlcmd, sqlparam);
                }
                finally
                {
                    if (odbcCommand != null)
                    {
                        // The command is disposed before the connection is closed.
                        odbcCommand.Dispose();
                    }
                    if (odbcConexion != null)
                    {
                        // Closing runs on every path, including the early returns after the
                        // connection was opened.
                        odbcConexion.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only letters, digits, '_' and '.'. Anything else, and null or empty, is
        /// rejected, so a name that passes can be pasted into SQL text.
        /// </summary>
        private static bool IsSafeSqlIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // char.IsLetterOrDigit accepts Unicode letters and digits, so a name with accented
            // letters passes. Example: "dbo.CallsHistory" passes, and "Calls History" fails on the
            // space.
            foreach (char ch in name)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.')
                {
                    return false;
                }
            }
            return true;
        }

        private static string ToUpperCaseFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // char.ToUpper follows the current culture. Example: "city" gives "City", and the rest
            // of the string is kept as is.
            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }

        /// <summary>
        /// Tells whether a number is one of the domain's media devices. The list is cached per
        /// domain in a static dictionary. An invalid domain Guid or any error gives false.
        /// </summary>
        private static bool IsDeviceNumberInMediaDevicesList(string domainGuid, string deviceNumber)
        {
            // false is the answer on each failure, whenever the domain's list is empty, and when
            // the number is not found.
            var bFound = false;
            try
            {
                // Only checks the format. A malformed domain Guid throws here and ends in the
                // catch with false.
                new Guid(domainGuid);
                if (_domainVirtualDevicesNumberDic == null)
                {
                    _domainVirtualDevicesNumberDic = new Dictionary<string, List<string>>();
                }
                lock (_domainVirtualDevicesNumberDic)
                {
                    // An empty list is registered first, so the fetch below has a list to fill for
                    // this domain.
                    if (!_domainVirtualDevicesNumberDic.ContainsKey(domainGuid))
                    {
                        _domainVirtualDevicesNumberDic.Add(domainGuid, new List<string>());
                    }
                }
                if (_domainVirtualDevicesNumberDic.ContainsKey(domainGuid))
                {
                    // An empty cached list is fetched again on each call, so a domain that
                    // returned nothing keeps asking the media service.
                    if (_domainVirtualDevicesNumberDic[domainGuid] == null || _domainVirtualDevicesNumberDic[domainGuid].Count == 0)
                    {
                        // The domain Guid is passed as the task state and read back as obj. The
                        // fill itself writes to the list under the dictionary lock.
                        Task fetchTask = new Task((obj) => 
                        {
                            try
                            {
                                // The media service is addressed by the domain Guid and asked for
                                // that domain's device numbers. A null or empty answer leaves the
                                // cached list empty.
                                var deviceNumbers = CContext.Services.Media(obj as string).TWS_GetMediaDeviceNumberListByDomain(obj as string);
                                if (deviceNumbers != null && deviceNumbers.Length > 0)
                                {
                                    lock (_domainVirtualDevicesNumberDic)
                                    {
                                        _domainVirtualDevicesNumberDic[domainGuid].AddRange(deviceNumbers);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A fetch error is logged inside the task, so the task does not
                                // fault and the Wait below does not throw for it.
                                CLogger.Error(e);
                            }

                        }, domainGuid);
                        fetchTask.Start();
                        // Waits at most 3 seconds. If the fetch is slower, this call answers
                        // false, and the task may still fill the cache afterwards for later calls.
                        fetchTask.Wait(3000);
                    }
                }
                // Added again here if missing, so the lookup below can index the dictionary
                // without a KeyNotFoundException.
                lock (_domainVirtualDevicesNumberDic)
                {
                    if (!_domainVirtualDevicesNumberDic.ContainsKey(domainGuid))
                    {
                        _domainVirtualDevicesNumberDic.Add(domainGuid, new List<string>());
                    }
                    // Checked under the lock, because the fetch may still be filling the list from
                    // its own thread.
                    if (_domainVirtualDevicesNumberDic[domainGuid] != null && _domainVirtualDevicesNumberDic[domainGuid].Count > 0)
                    {
                        // Exact string match: a number written differently from the media list
                        // counts as not found.
                        bFound = _domainVirtualDevicesNumberDic[domainGuid].Contains(deviceNumber);
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
            return bFound;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler first means an unsubscribe on another thread between the null
            // check and the call cannot make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
    #endregion
}
