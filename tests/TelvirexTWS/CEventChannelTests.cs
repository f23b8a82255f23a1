/*
 * Runs a server-mode and a client-mode CGenericEventProvider over loopback sockets and checks what
 * reaches the client: events and connection notices, but nothing for keep-alive, unreadable or
 * oversized data. Each test starts both ends on a fresh port and waits until the server sees a
 * client and exactly one connection notice has arrived. Only then does it send data and poll for
 * the result. The client's callback stores everything in m_received, which the helpers filter by
 * type. Both ends are stopped in finally, so a failed assertion leaves no socket open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using Telvirex.TWS.Server.SocketsEx;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TelvirexTWS
{
    /// <summary>
    /// The event channel: a server-mode CGenericEventProvider on a SocketServer pushes events to a
    /// client-mode one on a SocketClient, over loopback.
    /// </summary>
    public class CEventChannelTests
    {
        /// <summary>
        /// Filled by the callback and read by the polling helpers. Each access locks the list so a
        /// read never sees it part-way through an update.
        /// </summary>
        private readonly List<object> m_received = new List<object>();

        private void OnEvent(object message)
        {
            lock (m_received) { m_received.Add(message); }
        }

        private CGenericEvent[] Events()
        {
            // Only CGenericEvent objects count as events; connection notices and anything else are
            // left out.
            lock (m_received) { return m_received.OfType<CGenericEvent>().ToArray(); }
        }

        private int ConnectedCount()
        {
            // The client reports each connection as the string "Connected", so this counts
            // connects: for example, 2 after one reconnect.
            lock (m_received) { return m_received.Count(m => "Connected".Equals(m)); }
        }

        private static CGenericEvent CallEvent(string ccoId)
        {
            // Builds one call with a single CCo and a fixed user guid, which the tests read back
            // after the trip.
            CGenericCCo cco = new CGenericCCo();
            cco.m_ccoId = ccoId;
            CGenericEvent genericEvent = new CGenericEvent();
            genericEvent.userGuid = "user-1";
            genericEvent.genericCallEvent = new CGenericCCo[] { cco };
            return genericEvent;
        }

        private SocketServer StartServer(CGenericEventProvider server, int port)
        {
            SocketServer socketServer = new SocketServer(server);
            socketServer.AddListener(new IPEndPoint(IPAddress.Loopback, port));
            socketServer.Start();
            return socketServer;
        }

        private SocketClient StartClient(CGenericEventProvider client, int port)
        {
            // Every test passes the same two numeric arguments; only the oversized-message test
            // adds a fourth.
            SocketClient socketClient = new SocketClient(client, 200, 1000);
            socketClient.AddConnector(new IPEndPoint(IPAddress.Loopback, port));
            socketClient.Start();
            return socketClient;
        }

        [Fact]
        public void ServerEventReachesClient_AuditKeepAliveDoesNot()
        {
            CTelvirexTestHost.Init();
            int port = CTelvirexTestHost.FreePort();
            CGenericEventProvider server = new CGenericEventProvider(noTrace: true);
            CGenericEventProvider client = new CGenericEventProvider("", OnEvent, null, true, true);
            SocketServer socketServer = StartServer(server, port);
            SocketClient socketClient = StartClient(client, port);
            try
            {
                Assert.True(CTelvirexTestHost.WaitFor(() => server.IsConnected && ConnectedCount() == 1));
                // Both audit buffers are sent before the event. Assert.Single below shows they
                // produced no event on the client.
                server.sendData(CDelimiter.AUDITBUFFER);
                server.sendData(CDelimiter.AUDITANDDELIMITERBUFFER);
                server.sendGenericEvent(CallEvent("call-2"), true);
                Assert.True(CTelvirexTestHost.WaitFor(() => Events().Length >= 1));
                Assert.Single(Events());
                Assert.Equal("call-2", Events()[0].genericCallEvent[0].m_ccoId);
                Assert.Equal("user-1", Events()[0].userGuid);
            }
            finally
            {
                socketClient.Stop();
                socketServer.Stop();
            }
        }

        [Fact]
        public void ClientReconnectsAfterServerRestart()
        {
            CTelvirexTestHost.Init();
            int port = CTelvirexTestHost.FreePort();
            CGenericEventProvider server = new CGenericEventProvider(noTrace: true);
            CGenericEventProvider client = new CGenericEventProvider("", OnEvent, null, true, true);
            SocketServer socketServer = StartServer(server, port);
            SocketClient socketClient = StartClient(client, port);
            try
            {
                Assert.True(CTelvirexTestHost.WaitFor(() => server.IsConnected && ConnectedCount() == 1));
                // The client must notice that the server stopped before a new server is started on
                // the same port.
                socketServer.Stop();
                Assert.True(CTelvirexTestHost.WaitFor(() => !client.IsConnected));

                CGenericEventProvider server2 = new CGenericEventProvider(noTrace: true);
                // Reassigning socketServer makes finally stop the new server; the first one is
                // already stopped.
                socketServer = StartServer(server2, port);
                // This wait passes 20000 instead of the default. A count of 2 means the client
                // raised a second connection notice after reconnecting.
                Assert.True(CTelvirexTestHost.WaitFor(() => server2.IsConnected && ConnectedCount() == 2, 20000));
                server2.sendGenericEvent(CallEvent("call-3"), true);
                Assert.True(CTelvirexTestHost.WaitFor(() => Events().Length == 1));
                Assert.Equal("call-3", Events()[0].genericCallEvent[0].m_ccoId);
            }
            finally
            {
                socketClient.Stop();
                socketServer.Stop();
            }
        }

        [Fact]
        public void UnreadableMessageIsSkippedAndLaterEventsStillArrive()
        {
            CTelvirexTestHost.Init();
            int port = CTelvirexTestHost.FreePort();
            CGenericEventProvider server = new CGenericEventProvider(noTrace: true);
            CGenericEventProvider client = new CGenericEventProvider("", OnEvent, null, true, true);
            SocketServer socketServer = StartServer(server, port);
            SocketClient socketClient = StartClient(client, port);
            try
            {
                Assert.True(CTelvirexTestHost.WaitFor(() => server.IsConnected && ConnectedCount() == 1));
                // Raw bytes that do not form an event must be skipped without closing the link, so
                // the next event still arrives.
                server.sendData(System.Text.Encoding.UTF8.GetBytes("<notAnEvent/>"));
                server.sendGenericEvent(CallEvent("call-5"), true);
                Assert.True(CTelvirexTestHost.WaitFor(() => Events().Length == 1));
                Assert.Equal("call-5", Events()[0].genericCallEvent[0].m_ccoId);
            }
            finally
            {
                socketClient.Stop();
                socketServer.Stop();
            }
        }

        [Fact]
        public void SentCallEventCarriesNoPasswordsBehindAnEmptySlot()
        {
            CTelvirexTestHost.Init();
            int port = CTelvirexTestHost.FreePort();
            CGenericEventProvider server = new CGenericEventProvider(noTrace: true);
            CGenericEventProvider client = new CGenericEventProvider("", OnEvent, null, true, true);
            SocketServer socketServer = StartServer(server, port);
            SocketClient socketClient = StartClient(client, port);
            CGenericEvent genericEvent = CallEvent("call-6");
            CGenericConnection conn = new CGenericConnection() { m_connectionId = "conn-6" };
            CGenericUser party = new CGenericUser("domain-1", EConnectionDirection.ConnectionDirectionIncoming, "201");
            party.UserInfos = new CUserInfos { Username = "bob", Password = "secret" };
            // The first device slot is null, so the test expects password stripping to pass over
            // empty entries and still reach the real device.
            party.Devices = new List<CDevice> { null, new CDevice { Number = "201", Pass = "sip-secret" } };
            conn.m_Users[0] = party;
            // slot 0 empty, the party's connection in slot 1
            genericEvent.genericCallEvent[0].m_Connections[1] = conn;
            try
            {
                Assert.True(CTelvirexTestHost.WaitFor(() => server.IsConnected && ConnectedCount() == 1));
                server.sendGenericEvent(genericEvent, true);
                Assert.True(CTelvirexTestHost.WaitFor(() => Events().Length == 1));
                // The connection is found as the only non-null slot, so the test does not depend
                // on which index the receiver keeps.
                CGenericUser received = Events()[0].genericCallEvent[0].m_Connections.Single(c => c != null).m_Users[0];
                Assert.Equal("bob", received.UserInfos.Username);
                // The user name survives the trip, but both passwords arrive as null.
                Assert.Null(received.UserInfos.Password);
                Assert.Null(received.Devices.Single(d => d != null).Pass);
            }
            finally
            {
                socketClient.Stop();
                socketServer.Stop();
            }
        }

        [Fact]
        public void TooLongMessageIsDroppedAndTheConnectionKept()
        {
            CTelvirexTestHost.Init();
            int port = CTelvirexTestHost.FreePort();
            CGenericEventProvider server = new CGenericEventProvider(noTrace: true);
            CGenericEventProvider client = new CGenericEventProvider("", OnEvent, null, true, true);
            SocketServer socketServer = StartServer(server, port);
            // Differs from StartClient only in the fourth argument, 4000. With it, the 20000-byte
            // payload below is expected to be dropped.
            SocketClient socketClient = new SocketClient(client, 200, 1000, 4000);
            socketClient.AddConnector(new IPEndPoint(IPAddress.Loopback, port));
            socketClient.Start();
            try
            {
                Assert.True(CTelvirexTestHost.WaitFor(() => server.IsConnected && ConnectedCount() == 1));
                server.sendData(System.Text.Encoding.UTF8.GetBytes(new string('x', 20000)));
                server.sendGenericEvent(CallEvent("call-4"), true);
                Assert.True(CTelvirexTestHost.WaitFor(() => Events().Length == 1));
                Assert.Equal("call-4", Events()[0].genericCallEvent[0].m_ccoId);
                Assert.True(client.IsConnected);
                // There is still only one connection notice, so the oversized message did not
                // cause a disconnect and reconnect.
                Assert.Equal(1, ConnectedCount());
            }
            finally
            {
                socketClient.Stop();
                socketServer.Stop();
            }
        }
    }
}
