/*
 * Feeds CDelimiter the same messages as strings and as UTF-8 bytes and expects both forms to give
 * the same results. Each tag getter returns the text between a named opening and closing tag, or
 * an empty string when that tag is absent. The wait check rejects the connect message once
 * DELIMITER is appended, and the audit buffers are compared through their decoded text.
 */
using System.Text;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TWSConstants
{
    /// <summary>
    /// Tag extraction on messages as the event channel (CGenericEventProvider) builds them.
    /// </summary>
    public class CDelimiterTests
    {
        // GetOnConnectedResponse builds the connect message this way, then appends DELIMITER in client mode.
        private static string ConnectMessage(string token)
        {
            return "<TWS_WaitForGenericEvent><tokenGuid>[tokenGuid]</tokenGuid></TWS_WaitForGenericEvent>".Replace("[tokenGuid]", token);
        }

        [Fact]
        public void ConnectMessage_IsRecognisedAndGivesItsToken()
        {
            // The token mixes upper and lower case and holds a dash, so it must come back exactly
            // as written.
            string msg = ConnectMessage("Ab12-cd34");
            byte[] bytes = Encoding.UTF8.GetBytes(msg);

            Assert.True(CDelimiter.IsStringWaitForGenericEvent(msg));
            Assert.True(CDelimiter.IsStringWaitForGenericEvent(bytes));
            Assert.Equal("Ab12-cd34", CDelimiter.GetTokenGuid(msg));
            Assert.Equal("Ab12-cd34", CDelimiter.GetTokenGuid(bytes));
        }

        [Fact]
        public void ConnectMessage_WithDelimiterOrOtherText_IsNotAWaitMessage()
        {
            // A trailing DELIMITER, the audit buffer and a plain number all give false without
            // throwing.
            Assert.False(CDelimiter.IsStringWaitForGenericEvent(ConnectMessage("t") + CDelimiter.DELIMITER));
            Assert.False(CDelimiter.IsStringWaitForGenericEvent(CDelimiter.AUDITBUFFER));
            Assert.False(CDelimiter.IsStringWaitForGenericEvent(42));
        }

        [Fact]
        public void EventMessage_GivesEachTag()
        {
            string msg = "<CGenericEvent><EventType>CALL</EventType><mobileGuid>m-1</mobileGuid>"
                + "<objectGuid>o-2</objectGuid><userGuid>u-3</userGuid></CGenericEvent>";
            byte[] bytes = Encoding.UTF8.GetBytes(msg);

            Assert.Equal("CALL", CDelimiter.GetEventType(msg));
            Assert.Equal("m-1", CDelimiter.GetMobileGuid(bytes));
            Assert.Equal("o-2", CDelimiter.GetObjectGuid(bytes));
            Assert.Equal("u-3", CDelimiter.GetUserGuid(msg));
            // AUDITBUFFER holds an event whose type tag is AUDIT.
            Assert.Equal("AUDIT", CDelimiter.GetEventType(CDelimiter.AUDITBUFFER));
        }

        [Fact]
        public void MessageWithoutTheTag_GivesEmpty()
        {
            string msg = "<CGenericEvent><EventType>AUDIT</EventType></CGenericEvent>";

            Assert.Equal(string.Empty, CDelimiter.GetTokenGuid(msg));
            Assert.Equal(string.Empty, CDelimiter.GetMobileGuid(msg));
            Assert.Equal(string.Empty, CDelimiter.GetObjectGuid(msg));
            Assert.Equal(string.Empty, CDelimiter.GetUserGuid(Encoding.UTF8.GetBytes(msg)));
            // The wait message has no EventType tag, so GetEventType gives empty here too.
            Assert.Equal(string.Empty, CDelimiter.GetEventType("<TWS_WaitForGenericEvent></TWS_WaitForGenericEvent>"));
        }

        [Fact]
        public void AuditAndDelimiterBuffer_IsAuditFollowedByDelimiter()
        {
            // The decoded combined buffer must equal the audit text followed by DELIMITER.
            Assert.Equal(Encoding.UTF8.GetString(CDelimiter.AUDITBUFFER) + CDelimiter.DELIMITER,
                CDelimiter.GetString(CDelimiter.AUDITANDDELIMITERBUFFER));
        }
    }
}
