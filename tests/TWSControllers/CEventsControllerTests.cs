/*
 * Runs the console's event controller against a real socket. Each case starts a fresh session,
 * opens an event provider in server mode on a free loopback port, and points the controller at
 * that port. connect makes the controller dial in and waits until the server sees the connection.
 * receive subscribes a capture to one controller event, pushes a CGenericEvent from the server,
 * and blocks until the handler fires or 20 s pass. Dispose stops both the listener and the
 * controller's client socket, which the controller keeps in a private field.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using Telvirex.TWS.GenericClass;
using Telvirex.TWS.Server.SocketsEx;
using TWS_Constants;
using TWS_ContextPO;
using TWS_Controllers;
using TWS_Controllers.TWS_ContactsController;
using TWS_Models.Contact;
using Xunit;

namespace TWS.Tests.TWSControllers
{
    /// <summary>
    /// A server-mode CGenericEventProvider on a loopback port stands in for the TWS server's event
    /// socket; the console's CEventsController connects to it.
    /// </summary>
    [Collection("TWS_Controllers")]
    public class CEventsControllerTests : IDisposable
    {
        /// <summary>
        /// Both fields live for one test case, since xUnit builds a new instance, and so a new
        /// server, for each case.
        /// </summary>
        private readonly CGenericEventProvider _server;
        private readonly SocketServer _socketServer;

        public CEventsControllerTests()
        {
            // Creating the session resets the shared controllers and replaces the web services
            // with fakes; only these side effects are needed, so the object itself is dropped.
            new CSession();
            _server = new CGenericEventProvider("", null, null, false, true);
            _socketServer = new SocketServer(_server);
            // Port 0 lets the operating system choose a free port, so cases never collide on a
            // fixed one; the chosen port is read back from the listener after Start.
            _socketServer.AddListener(new IPEndPoint(IPAddress.Loopback, 0));
            _socketServer.Start();
            // The controller is pointed at the listener's real port before any case calls connect.
            CEventsController.EventSocketPort = _socketServer.ListenerEndPoints[0].Port;
        }

        public void Dispose()
        {
            _socketServer.Stop();
            // The console's connection would otherwise keep reconnecting to this port for the rest
            // of the run, and reach the server of another test that is given the same port.
            SocketClient client = (SocketClient)typeof(CEventsController).GetField("_socketClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CContextPO.Controllers.Events);
            // The field may hold null, and the null-conditional then skips the stop.
            client?.Stop();
        }

        private void connect()
        {
            // The connection is not complete when this call returns, so the loop below polls for
            // it.
            CContextPO.Controllers.Events.CreateSocketEvent("127.0.0.1");
            // Polls every 20 ms for up to 20 s, so a failed connection ends in the assertion's
            // message rather than in a silent timeout inside receive.
            DateTime limit = DateTime.Now.AddSeconds(20);
            while (!_server.IsConnected && DateTime.Now < limit)
            {
                Thread.Sleep(20);
            }
            Assert.True(_server.IsConnected, "the console did not connect");
        }

        /// <summary>
        /// Sends the event from the server and returns the sender of the console event, or null
        /// after 20 s.
        /// </summary>
        private object receive(Action<EventHandler> subscribe, CGenericEvent genericEvent)
        {
            // payload stays null if no event arrives before the wait expires, and that null is how
            // callers see a timeout.
            object payload = null;
            ManualResetEvent received = new ManualResetEvent(false);
            // The handler is attached before the event is sent, so an event raised quickly on the
            // controller's thread cannot be missed; handlers added here stay subscribed for the
            // rest of the case.
            subscribe((sender, e) => { payload = sender; received.Set(); });
            _server.sendGenericEvent(genericEvent);
            // The wait's own result is ignored, because callers tell success from timeout by a
            // null payload.
            received.WaitOne(20000);
            return payload;
        }

        [Fact]
        public void CallEvent_RaisesTheCallsSentByTheServer_OffTheCallersThread()
        {
            connect();
            CGenericConnection connection = new CGenericConnection() { m_deviceNumber = "1001", m_callLogId = "log-1" };
            CGenericCCo cco = new CGenericCCo() { m_ccoId = "7", m_ccoState = ECCoState.active, m_Connections = new[] { connection } };
            int testThread = Thread.CurrentThread.ManagedThreadId;
            // Starting equal to the test's thread means the final NotEqual also fails if the
            // handler never ran.
            int eventThread = testThread;
            // This handler is subscribed before the one receive adds, so in the multicast order it
            // runs first, and its write is done before receive's wait is released.
            CContextPO.Controllers.Events.CallEvent += (sender, e) => eventThread = Thread.CurrentThread.ManagedThreadId;

            // The sender of CallEvent is expected to be the array from genericCallEvent, not the
            // CGenericEvent that wraps it.
            CGenericCCo[] calls = (CGenericCCo[])receive(h => CContextPO.Controllers.Events.CallEvent += h, new CGenericEvent() { userGuid = CSession.UserGuid, genericCallEvent = new[] { cco } });

            Assert.NotNull(calls);
            Assert.Equal("7", calls[0].m_ccoId);
            Assert.Equal(ECCoState.active, calls[0].m_ccoState);
            Assert.Equal("log-1", calls[0].m_Connections[0].m_callLogId);
            Assert.NotEqual(testThread, eventThread);
        }

        [Fact]
        public void CallSupervisionEvent_KeepsADeviceInTerminalMode_UntilItLeavesIt()
        {
            connect();
            // (CContactExt's other constructors need PresentationCore.)
            CContactExt contact = new CContactExt() { PhonesExt = new List<CPhoneExt>() { new CPhoneExt() { Value = "2002" } } };
            // TERMINAL_MODE on device 2002 is the state in which the controller is expected to
            // keep a supervision for that device.
            CGenericConnection connection = new CGenericConnection() { m_deviceNumber = "2002", m_currentState = EConnectionState.TERMINAL_MODE };

            // The same connection is passed by ref both times; the second time it is passed after
            // its state has changed.
            object supervision = receive(h => CContextPO.Controllers.Events.CallSupervisionEvent += h, new CGenericEvent() { userGuid = CSession.UserGuid, genericCallSupervisionEvent = new CGenericConnectionSupervision(ref connection) });
            Assert.IsType<CGenericConnectionSupervision>(supervision);
            // The lookup goes through the contact's phone value, 2002, which matches the
            // connection's device number.
            Assert.Equal("2002", CContextPO.Controllers.Events.GetConnectionSupervisionByContactExt(contact).m_deviceNumber);

            connection.m_currentState = EConnectionState.ConnectionCleared;
            receive(h => CContextPO.Controllers.Events.CallSupervisionEvent += h, new CGenericEvent() { userGuid = CSession.UserGuid, genericCallSupervisionEvent = new CGenericConnectionSupervision(ref connection) });
            // After the device reports ConnectionCleared, the contact has no supervision left.
            Assert.Null(CContextPO.Controllers.Events.GetConnectionSupervisionByContactExt(contact));
        }

        [Fact]
        public void CallSupervisionEvent_ShowsTheLineOnTheContactsHavingThatPhone_UntilItIsCleared()
        {
            connect();
            CContactExt contact = new CContactExt() { Company = "Acme", PhonesExt = new List<CPhoneExt>() { new CPhoneExt() { Value = "2003" } } };
            // The controller's own load builds its contacts with constructors that need PresentationCore.
            object contacts = CContextPO.Controllers.ContactsController;
            // Marking the contacts controller as loaded and replacing its list makes this single
            // contact the one that the supervision update can reach.
            typeof(CContactsControllerV4).GetField("_isLoaded", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(contacts, true);
            typeof(CContactsControllerV4).GetField("_allContacts", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(contacts, new List<CContactExt>() { contact });
            // A server whose parameter CheckCallSupervisionResolver is set sends the parties.
            typeof(CGenericEventProvider).GetField("_checkCallSupervisionResolver", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_server, true);
            // The supervision carries the party list from which the contact's message is built.
            CGenericConnectionSupervision supervision = new CGenericConnectionSupervision() { m_deviceNumber = "2003", m_currentState = EConnectionState.TERMINAL_MODE, m_Users = new[] { new CGenericUser() { Lastname = "Berg", Firstname = "Anna" } } };

            receive(h => CContextPO.Controllers.Events.CallSupervisionEvent += h, new CGenericEvent() { userGuid = CSession.UserGuid, genericCallSupervisionEvent = supervision });
            Assert.Equal(EConnectionState.TERMINAL_MODE, contact.ConnectionState);
            // The expected message is the party's last name, then a space, then the first name.
            Assert.Equal("Berg Anna", contact.ContactMessage);

            supervision.m_currentState = EConnectionState.ConnectionCleared;
            receive(h => CContextPO.Controllers.Events.CallSupervisionEvent += h, new CGenericEvent() { userGuid = CSession.UserGuid, genericCallSupervisionEvent = supervision });
            Assert.Equal(EConnectionState.ConnectionCleared, contact.ConnectionState);
            // Clearing the line brings the company back as the contact's message and sets its
            // colour to the asserted value.
            Assert.Equal("Acme", contact.ContactMessage);
            Assert.Equal("#00FFFFFF", contact.ColorConnectionState);
        }

        [Fact]
        public void RuleEvent_RaisesTheEventsRuleChange()
        {
            connect();

            // The outer event is addressed to the session user, while the rule event inside it
            // carries another guid; the sender is expected to be that inner rule event.
            object ruleEvent = receive(h => CContextPO.Controllers.Events.RuleEvent += h, new CGenericEvent() { userGuid = CSession.UserGuid, genericRuleEvent = new CGenericRuleEvent() { UserGuid = "U2" } });

            Assert.Equal("U2", ((CGenericRuleEvent)ruleEvent).UserGuid);
        }
    }
}
