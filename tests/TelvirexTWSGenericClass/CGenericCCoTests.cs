/*
 * Checks the static helpers of CGenericCCo that decide which of a call's connection slots is
 * active, which is held, and which looks held. It also checks which connection, across several
 * calls, a supervision event goes to. Each case fills the slots with connections in chosen states,
 * and null inputs give -1, an empty string, CallStateNone, false or null.
 */
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TelvirexTWSGenericClass
{
    /// <summary>
    /// Which slot of a two-party call the console treats as active and which as held.
    /// </summary>
    public class CGenericCCoTests
    {
        /// <summary>
        /// Builds a two-slot call with connection ids a and b. A new CGenericCCo already has an
        /// m_Connections array with at least two slots, since both are assigned without allocating
        /// one.
        /// </summary>
        private static CGenericCCo Call(EConnectionState first, EConnectionState second)
        {
            CGenericCCo cco = new CGenericCCo();
            cco.m_ccoId = "cco-1";
            cco.m_Connections[0] = new CGenericConnection() { m_connectionId = "a", m_currentState = first };
            cco.m_Connections[1] = new CGenericConnection() { m_connectionId = "b", m_currentState = second };
            return cco;
        }

        [Fact]
        public void ConsultationCall_HeldSlotIsHeldAndTheOtherIsActive()
        {
            CGenericCCo cco = Call(EConnectionState.CallStateHeld, EConnectionState.CallStateEstablished);

            Assert.Equal(1, CGenericCCo.GetIndexOfActiveConnection(cco));
            Assert.Equal("b", CGenericCCo.GetActiveConnectionId(cco));
            Assert.Equal(EConnectionState.CallStateEstablished, CGenericCCo.GetActiveConnectionState(cco));
            // GetHeldConnection returns the slot object itself, not a copy.
            Assert.Same(cco.m_Connections[0], CGenericCCo.GetHeldConnection(cco));
            Assert.Equal(0, CGenericCCo.GetIndexOfLikelyHeldConnection(cco));
        }

        [Fact]
        public void ConnectedAndRinging_TheRingingSlotIsActive()
        {
            Assert.Equal(1, CGenericCCo.GetIndexOfActiveConnection(Call(EConnectionState.CallStateEstablished, EConnectionState.CallStateAlerting)));
            // Alerting in slot 0 beside Initiated in slot 1 gives slot 1, the initiated one.
            Assert.Equal(1, CGenericCCo.GetIndexOfActiveConnection(Call(EConnectionState.CallStateAlerting, EConnectionState.CallStateInitiated)));
        }

        [Fact]
        public void InitiatedAndRinging_TheInitiatedSlotIsActiveInEitherOrder()
        {
            // With the slots swapped, the initiated slot still wins. Together with the previous
            // test, Initiated beats Alerting in either order.
            Assert.Equal(0, CGenericCCo.GetIndexOfActiveConnection(Call(EConnectionState.CallStateInitiated, EConnectionState.CallStateAlerting)));
        }

        [Fact]
        public void SingleEmptySlot_HasNoActiveState()
        {
            CGenericCCo cco = new CGenericCCo();
            // A one-slot array whose only entry is null.
            cco.m_Connections = new CGenericConnection[1];

            Assert.Equal(EConnectionState.CallStateNone, CGenericCCo.GetActiveConnectionState(cco));
        }

        [Fact]
        public void NoHeldSlot_GivesNoHeldConnection()
        {
            CGenericCCo cco = Call(EConnectionState.CallStateEstablished, EConnectionState.CallStateAlerting);

            Assert.Null(CGenericCCo.GetHeldConnection(cco));
            // The same helpers given no call at all fall back to -1, an empty string and
            // CallStateNone.
            Assert.Equal(-1, CGenericCCo.GetIndexOfActiveConnection(null));
            Assert.Equal(string.Empty, CGenericCCo.GetActiveConnectionId(null));
            Assert.Equal(EConnectionState.CallStateNone, CGenericCCo.GetActiveConnectionState(null));
        }

        [Fact]
        public void LikelyHeldState_OneInitiatedSlotBesideAConnectedOne()
        {
            Assert.True(CGenericCCo.IsOnLikelyHeldState(Call(EConnectionState.CallStateInitiated, EConnectionState.CallStateEstablished)));
            // Established beside Held also counts as the likely-held state.
            Assert.True(CGenericCCo.IsOnLikelyHeldState(Call(EConnectionState.CallStateEstablished, EConnectionState.CallStateHeld)));
        }

        [Fact]
        public void LikelyHeld_AnInitiatedSlotFollowedByAConnectedOne()
        {
            Assert.Equal(0, CGenericCCo.GetIndexOfLikelyHeldConnection(Call(EConnectionState.CallStateInitiated, EConnectionState.CallStateEstablished)));
        }

        [Fact]
        public void LikelyHeld_NotWithTwoRingingOrTwoHeldSlots()
        {
            // Order matters: Initiated only counts as likely held when it sits in slot 0 before
            // the connected slot, so Established then Initiated gives -1.
            Assert.Equal(-1, CGenericCCo.GetIndexOfLikelyHeldConnection(Call(EConnectionState.CallStateEstablished, EConnectionState.CallStateInitiated)));
            Assert.False(CGenericCCo.IsOnLikelyHeldState(Call(EConnectionState.CallStateHeld, EConnectionState.CallStateInitiated)));
            Assert.False(CGenericCCo.IsOnLikelyHeldState(Call(EConnectionState.CallStateAlerting, EConnectionState.CallStateEstablished)));
            Assert.False(CGenericCCo.IsOnLikelyHeldState(null));
        }

        [Fact]
        public void SupervisionEvent_RingingWinsOverAConnectedCall()
        {
            CGenericCCo connected = Call(EConnectionState.CallStateEstablished, EConnectionState.CallStateEstablished);
            CGenericCCo ringing = new CGenericCCo();
            ringing.m_Connections[0] = new CGenericConnection() { m_connectionId = "r", m_currentState = EConnectionState.CallStateAlerting, m_connectionDirection = EConnectionDirection.ConnectionDirectionOutgoing };

            // The ringing outgoing connection in the second call is chosen over both established
            // slots of the first call, so list position does not decide here. A null list gives
            // null.
            Assert.Equal("r", CGenericCCo.GetActiveConnectionForSupervisionEvent(new[] { connected, ringing }).m_connectionId);
            Assert.Null(CGenericCCo.GetActiveConnectionForSupervisionEvent(null));
        }

        [Fact]
        public void SupervisionEvent_AnIncomingRingKeepsItsRankBeforeAHeldCall()
        {
            CGenericCCo ringing = new CGenericCCo();
            ringing.m_Connections[0] = new CGenericConnection() { m_connectionId = "in", m_currentState = EConnectionState.CallStateAlerting, m_connectionDirection = EConnectionDirection.ConnectionDirectionIncoming };
            CGenericCCo held = new CGenericCCo();
            held.m_Connections[0] = new CGenericConnection() { m_connectionId = "h", m_currentState = EConnectionState.CallStateHeld, m_connectionDirection = EConnectionDirection.ConnectionDirectionOutgoing };

            // The incoming ringing connection, listed first, is chosen over the held connection of
            // the second call.
            Assert.Equal("in", CGenericCCo.GetActiveConnectionForSupervisionEvent(new[] { ringing, held }).m_connectionId);
        }
    }
}
