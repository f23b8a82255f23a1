/*
 * Drives connections through ringing, answer and clearing, calling CGenericConnection.save at each
 * stage. It then checks what the store holds: the call log document, the history row and the
 * user's missed-call notification. Each test uses fresh domain and user GUIDs so its queries see
 * only its own data. CCallSetup.Later pauses between state changes so the time stamps of a call
 * strictly increase.
 */
using System.Linq;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using TWS_Context;
using Xunit;

namespace TWS.Tests.TelvirexTWSGenericClass
{
    /// <summary>
    /// The call log a connection writes (CGenericConnection.save): its document, its history row and
    /// the missed-call notification.
    /// </summary>
    [Collection("CContext")]
    public class CCallLogTests
    {
        private readonly string _domain = CCallSetup.NewGuid();
        private readonly string _user = CCallSetup.NewGuid();

        public CCallLogTests()
        {
            CCallSetup.Init();
        }

        private CNotification MissedCalls()
        {
            // Returns the first notification owned by the user, or null when none exists.
            return CContext.Database.Queryable<CNotification>().Where(n => n.OwnerGuid == _user).FirstOrDefault();
        }

        [Fact]
        public void AnsweredCall_OpensTheDocumentThenClosesItAndWritesTheHistory()
        {
            CContact anna = CCallSetup.StoreContact(_domain, "Anna", "Berg", "0611111111");
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0611111111");
            // Resolves the caller against the stored contacts before saving, so the document can
            // name the contact as its ToGuid.
            CGenericConnection.updateSpeakerInfo(conn);

            // A save while the call still rings is expected to store an open document and no
            // history row yet.
            CGenericConnection.save(conn, false);

            CDocument doc = CCallSetup.Document(conn);
            Assert.True(doc.IsOpen);
            Assert.Equal(EActionType.CALL, doc.ActionType);
            Assert.Equal(_user, doc.OwnerGuid);
            Assert.Equal(anna.PersonGuid, doc.ToGuid);
            Assert.Equal("0611111111", doc.ToPhone);
            Assert.Empty(CCallSetup.History(_user));

            CCallSetup.Later();
            conn.m_currentState = EConnectionState.CallStateEstablished;
            CCallSetup.Later();
            conn.m_currentState = EConnectionState.ConnectionCleared;
            // The save after ConnectionCleared is expected to close the document and write one
            // history row.
            CGenericConnection.save(conn, false);

            doc = CCallSetup.Document(conn);
            Assert.False(doc.IsOpen);
            Assert.Equal(1, doc.Call.Success);
            CCallHistory history = Assert.Single(CCallSetup.History(_user));
            Assert.Equal(doc.Call.Guid, history.CallId);
            Assert.Equal(1, history.Success);
            Assert.Equal((int)EConnectionDirection.ConnectionDirectionIncoming, history.IncomingCall);
            Assert.Equal(anna.PersonGuid, history.ContactGuid);
            Assert.Equal("Berg", history.ContactLastName);
            Assert.Equal("0611111111", history.ContactPhoneNumber);
            // These three stamps fall at ringing, answer and end, each separated by a 20 ms Later
            // pause.
            Assert.True(history.TimeStart < history.TimeStart1 && history.TimeStart1 < history.TimeEnd);
            // An answered incoming call leaves no missed-call notification.
            Assert.Null(MissedCalls());
        }

        [Fact]
        public void UnansweredIncomingCalls_CountInTheMissedCallNotification()
        {
            CCallSetup.Call(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0644444444", false);

            // An unanswered call is still logged, with Success 0.
            Assert.Equal(0, Assert.Single(CCallSetup.History(_user)).Success);
            CNotification missed = MissedCalls();
            Assert.Equal("1", missed.Parameter);
            // The notification id is PBXCALL- followed by the user GUID, one per user.
            Assert.Equal("PBXCALL-" + _user, missed.NotifGuid);
            Assert.Equal(EActionType.CALL, missed.ActionType);

            CCallSetup.Call(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0644444444", false);

            // After a second missed call, the notification found for the user reads 2.
            Assert.Equal("2", MissedCalls().Parameter);
        }

        [Fact]
        public void UnansweredOutgoingCall_IsNoMissedCall()
        {
            CCallSetup.Call(_domain, _user, EConnectionDirection.ConnectionDirectionOutgoing, "0655555555", false);

            Assert.Equal(0, Assert.Single(CCallSetup.History(_user)).Success);
            // Only incoming calls count as missed; an unanswered outgoing call adds nothing.
            Assert.Null(MissedCalls());
        }

        [Fact]
        public void EndOfACallWhoseFirstSaveStoredNothing_StillClosesItsDocument()
        {
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0666666666");
            CGenericConnection.updateSpeakerInfo(conn);
            // the first save built the call but its document never reached the store
            conn.m_doc.Call = new CCall() { Guid = CCallSetup.NewGuid(), Device = conn.m_deviceNumber, UserGuid = _user };
            CCallSetup.Later();
            conn.m_currentState = EConnectionState.ConnectionCleared;

            // The only save happens at the end, yet the test expects a closed document found under
            // m_callLogId and a history row carrying the Guid of the call set above.
            CGenericConnection.save(conn, false);

            Assert.False(CCallSetup.Document(conn).IsOpen);
            Assert.Equal(conn.m_doc.Call.Guid, Assert.Single(CCallSetup.History(_user)).CallId);
        }
    }
}
