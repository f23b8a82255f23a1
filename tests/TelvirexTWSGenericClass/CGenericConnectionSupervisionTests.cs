/*
 * These tests check the anti-flood of CGenericConnectionSupervision. Each test builds a ringing
 * connection with CCallSetup, wraps it in one or more supervision objects and asks
 * CanISendCallSupervisionEventTo whether an event may go to a recipient. The answers show that
 * what has already been sent is remembered across supervision instances and is shared by
 * recipient, state and connection. The class is in the xUnit "CContext" collection, so it does not
 * run in parallel with other tests in that collection.
 */
using System.Threading;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TelvirexTWSGenericClass
{
    /// <summary>
    /// The supervision anti-flood: one event per recipient, state and party within TIMERINTERVALL.
    /// </summary>
    [Collection("CContext")]
    public class CGenericConnectionSupervisionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own fresh domain and
        /// user GUIDs.
        /// </summary>
        private readonly string _domain = CCallSetup.NewGuid();
        private readonly string _user = CCallSetup.NewGuid();

        public CGenericConnectionSupervisionTests()
        {
            // Runs before every test, because each test has its own instance.
            CCallSetup.Init();
        }

        private static CGenericConnectionSupervision Supervision(CGenericConnection conn)
        {
            // The constructor takes the connection by ref, so any reassignment it makes only
            // changes this helper's parameter and not the caller's variable.
            return new CGenericConnectionSupervision(ref conn);
        }

        [Fact]
        public void SameEventTwice_IsSentOnce_ButToEachRecipient()
        {
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionOutgoing, "0611111111");
            CGenericConnectionSupervision ringing = Supervision(conn);
            string supervisor = CCallSetup.NewGuid();

            Assert.True(ringing.CanISendCallSupervisionEventTo(supervisor));
            // A second supervision object for the same connection and state is refused for the
            // same recipient, so the memory is not held per instance.
            Assert.False(Supervision(conn).CanISendCallSupervisionEventTo(supervisor));
            // A different recipient for the same event is still allowed.
            Assert.True(ringing.CanISendCallSupervisionEventTo(CCallSetup.NewGuid()));
        }

        [Fact]
        public void StateChanges_AreNeverHeldBack()
        {
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionOutgoing, "0611111111");
            CGenericConnectionSupervision ringing = Supervision(conn);
            // Moving the connection to established before wrapping it again gives a supervision
            // object with a different state.
            conn.m_currentState = EConnectionState.CallStateEstablished;
            CGenericConnectionSupervision answered = Supervision(conn);
            string supervisor = CCallSetup.NewGuid();

            Assert.True(ringing.CanISendCallSupervisionEventTo(supervisor));
            Assert.True(answered.CanISendCallSupervisionEventTo(supervisor));
            // answering forgot the ringing event, so ringing again is sent at once
            Assert.True(ringing.CanISendCallSupervisionEventTo(supervisor));
            // Sending ringing again in turn lets the established event through once more.
            Assert.True(answered.CanISendCallSupervisionEventTo(supervisor));
        }

        [Fact]
        public void IncomingRinging_IsFilteredAsInitiated()
        {
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0611111111");

            // The supervision reports CallStateInitiated for incoming ringing, not the
            // connection's own state.
            Assert.Equal(EConnectionState.CallStateInitiated, Supervision(conn).m_currentState);
        }

        [Fact]
        public void SameEvent_IsSentAgainAfterTheInterval()
        {
            CGenericConnection conn = CCallSetup.Ringing(_domain, _user, EConnectionDirection.ConnectionDirectionOutgoing, "0611111111");
            CGenericConnectionSupervision ringing = Supervision(conn);
            string supervisor = CCallSetup.NewGuid();
            // TIMERINTERVALL is a static field, so the old value is saved here and restored in the
            // finally block, which keeps other tests from seeing 200.
            int interval = CGenericConnectionSupervision.TIMERINTERVALL;
            CGenericConnectionSupervision.TIMERINTERVALL = 200;
            try
            {
                Assert.True(ringing.CanISendCallSupervisionEventTo(supervisor));
                // A 400 ms sleep is twice the 200 set above, so the first event has expired before
                // the second call.
                Thread.Sleep(400);
                Assert.True(ringing.CanISendCallSupervisionEventTo(supervisor));
            }
            finally
            {
                CGenericConnectionSupervision.TIMERINTERVALL = interval;
            }
        }
    }
}
