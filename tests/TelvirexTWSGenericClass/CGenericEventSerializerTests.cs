/*
 * These tests check the byte form of CGenericEvent built by CGenericEventSerializer. An AUDIT
 * event has to become exactly the CDelimiter.AUDITBUFFER bytes and read back as AUDIT. A call
 * event with one CCo, one connection and one user has to survive serializing and then
 * deserializing with "utf-8" encoding.
 */
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TelvirexTWSGenericClass
{
    /// <summary>
    /// The XML of the event channel.
    /// </summary>
    public class CGenericEventSerializerTests
    {
        [Fact]
        public void AuditEvent_IsTheAuditBuffer()
        {
            CGenericEventSerializer serializer = new CGenericEventSerializer();

            byte[] bytes = serializer.serializeGenericEventFromObject(new CGenericEvent() { EventType = EEventType.AUDIT });

            // The audit event is not written field by field; its bytes must equal the constant
            // buffer.
            Assert.Equal(CDelimiter.AUDITBUFFER, bytes);
            Assert.Equal(EEventType.AUDIT, serializer.deserializeByteToGenericEvent(CDelimiter.AUDITBUFFER, "utf-8").EventType);
        }

        [Fact]
        public void CallEvent_ComesBackWithItsConnectionAndParty()
        {
            // The event holds one CCo with one connection and one incoming caller at index 0, the
            // only slots checked afterwards.
            CGenericConnection conn = new CGenericConnection() { m_connectionId = "c1", m_deviceNumber = "201", m_currentState = EConnectionState.CallStateAlerting };
            conn.m_connectionDirection = EConnectionDirection.ConnectionDirectionIncoming;
            conn.m_Users[0] = new CGenericUser("domain", EConnectionDirection.ConnectionDirectionIncoming, "0611111111") { Lastname = "Berg", m_UserInfoName = "Anna Berg" };
            CGenericCCo cco = new CGenericCCo() { m_ccoId = "cco1", m_ccoState = ECCoState.offered };
            cco.m_Connections[0] = conn;
            CGenericEvent ev = new CGenericEvent() { userGuid = "user1", genericCallEvent = new[] { cco } };
            CGenericEventSerializer serializer = new CGenericEventSerializer();

            CGenericEvent back = serializer.deserializeByteToGenericEvent(serializer.serializeGenericEventFromObject(ev), "utf-8");

            Assert.Equal("user1", back.userGuid);
            // Assert.Single fails unless the array has exactly one CCo, and returns it.
            CGenericCCo backCco = Assert.Single(back.genericCallEvent);
            Assert.Equal(ECCoState.offered, backCco.m_ccoState);
            CGenericConnection backConn = backCco.m_Connections[0];
            Assert.Equal("c1", backConn.m_connectionId);
            Assert.Equal(EConnectionState.CallStateAlerting, backConn.m_currentState);
            Assert.Equal(EConnectionDirection.ConnectionDirectionIncoming, backConn.m_connectionDirection);
            Assert.Equal("0611111111", backConn.m_Users[0].m_publicUserNumber);
            Assert.Equal("Berg", backConn.m_Users[0].Lastname);
            // The name set in m_UserInfoName is expected to come back in m_UserInfoDisplay.
            Assert.Equal("Anna Berg", backConn.m_Users[0].m_UserInfoDisplay);
        }
    }
}
