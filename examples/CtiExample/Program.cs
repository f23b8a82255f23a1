/*
 * Sets up every part a CTI host needs inside one process and then drives a single call through it.
 * Contacts are saved first so that the caller's number can be matched to a stored contact. The
 * event server and client are started, and the example waits until both report a connection. Then
 * the monitor is wired to the PBX link and the device is monitored. Each step is checked by
 * polling with Wait, which throws TimeoutException after 15 s. OnEvent runs on the client's side
 * and records events in s_events, which WaitEvent polls for the expected call state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DorsaLix;
using Pbx;
using Telvirex.TWS.GenericClass;
using Telvirex.TWS.Server.SocketsEx;
using TWS_Constants;
using TWS_Context;

namespace CtiExample
{
    /// <summary>
    /// Plays the host's part: context and store, the event provider server, the monitor with a
    /// minimal PBX plug-in linked to the PBX stand-in, one monitored device whose user is a stored
    /// contact, and a console client that receives the events. Then a call rings, is answered and
    /// cleared.
    /// </summary>
    public static class Program
    {
        private static readonly AutoResetEvent s_eventReceived = new AutoResetEvent(false);
        /// <summary>
        /// Locked in OnEvent and in WaitEvent, because the two run on different threads.
        /// </summary>
        private static readonly List<CGenericEvent> s_events = new List<CGenericEvent>();

        public static int Main()
        {
            // the host: server factory and the (stand-in) store
            CContext.Factory = new TWS_Context.Controllers.CServerFactory();
            CContext.DatabaseConnectionString = "mongodb://localhost/CtiExample";

            CDomain domain = new CDomain { Guid = Guid.NewGuid().ToString(), Name = "example" };
            string linkGuid = Guid.NewGuid().ToString();
            // PbxLinkGuid equals the link's Guid on the line that builds it, which is how
            // ProviderOf pairs this phone with the provider.
            CDevice phone = new CDevice { Guid = Guid.NewGuid().ToString(), Number = "201", PbxLinkGuid = linkGuid, DomainGuid = domain.Guid };
            CContact user = new CContact
            {
                Guid = Guid.NewGuid().ToString(), PersonGuid = Guid.NewGuid().ToString(), DomainGuid = domain.Guid, IsUser = true,
                Firstname = "Bob", Lastname = "Operator",
                UserInfos = new CUserInfos { Username = "bob", Enabled = true },
                Devices = new List<CDevice> { phone }
            };
            CContact caller = new CContact
            {
                Guid = Guid.NewGuid().ToString(), PersonGuid = Guid.NewGuid().ToString(), DomainGuid = domain.Guid,
                Firstname = "Alice", Lastname = "Martin", Company = "Example Ltd",
                Phones = new List<CContactInfo> { new CContactInfo { Type = default(EContactInfoType), Value = "0612345678" } }
            };
            // Saved before the call rings, so that updateSpeakerInfo can find the caller, whose
            // stored phone equals the number passed to Incoming.
            CContext.Database.Save<CContact>(user);
            CContext.Database.Save<CContact>(caller);

            // the PBX stand-in on loopback
            CPbxStandIn pbx = new CPbxStandIn();
            pbx.Start();

            // the event provider, server side, and a console's client on loopback
            CGenericEventProvider eventServer = new CGenericEventProvider();
            SocketServer socketServer = new SocketServer(eventServer);
            // Port 0 lets the system choose a free port, read back through ListenerEndPoints.
            socketServer.AddListener(new IPEndPoint(IPAddress.Loopback, 0));
            socketServer.Start();
            int eventPort = socketServer.ListenerEndPoints[0].Port;

            CGenericEventProvider eventClient = new CGenericEventProvider(user.Guid, OnEvent, false, true);
            // Reconnects after 1000 ms instead of the default 5000.
            SocketClient socketClient = new SocketClient(eventClient, 1000);
            socketClient.AddConnector(new IPEndPoint(IPAddress.Loopback, eventPort));
            socketClient.Start();
            // Both ends must be connected before the monitor starts sending, or early events would
            // have nowhere to go.
            Wait(() => eventServer.IsConnected && eventClient.IsConnected, "event channel");
            Console.WriteLine("event channel up on 127.0.0.1:{0}", eventPort);

            // the monitor with its PBX link
            CExampleMonitor monitor = new CExampleMonitor();
            monitor.Init(eventServer, domain);
            CPbxLink link = new CPbxLink { Guid = linkGuid, DomainGuid = domain.Guid, PbxType = EPbxType.PBX_NONE, Ip = "127.0.0.1", Port = pbx.Port, Capacity = 10 };
            // Registered before Start, so that the provider is in the table when devices look it
            // up.
            monitor.AddProvider(new CExampleProvider(link, domain));
            monitor.Start(false);
            Wait(() => pbx.LinkCount == 1, "PBX link");
            Console.WriteLine("PBX link up on 127.0.0.1:{0}", pbx.Port);

            EError started = monitor.WebStartCTIMonitorUserOneDevice(user, phone);
            Wait(() => pbx.IsMonitored("201"), "device monitored");
            Console.WriteLine("monitor device 201 of {0} {1}: {2}", user.Firstname, user.Lastname, started);

            // a call: ringing, answered through the monitor, cleared by the caller
            string callId = pbx.Incoming("201", "0612345678");
            WaitEvent(EConnectionState.CallStateAlerting);
            Console.WriteLine("answer call {0}: {1}", callId, monitor.AnswerCall(callId, "201"));
            WaitEvent(EConnectionState.CallStateEstablished);
            // Makes more than a second pass between the answer and the clear.
            Thread.Sleep(1100);
            pbx.Clear(callId);
            WaitEvent(EConnectionState.ConnectionCleared);

            // the call log, written by the monitor's log thread
            Wait(() => CContext.Database.Queryable<CCallHistory>().Any(h => h.UserGuid == user.Guid), "call history");
            CDocument doc = CContext.Database.Queryable<CDocument>().Where(d => d.OwnerGuid == user.Guid).First();
            Console.WriteLine("call log document: open={0} to={1} {2} ({3}) incoming={4} success={5}",
                doc.IsOpen, doc.ToFirstName, doc.ToLastName, doc.ToPhone, doc.Call.IncomingCall, doc.Call.Success);
            CCallHistory history = CContext.Database.Queryable<CCallHistory>().Where(h => h.UserGuid == user.Guid).First();
            Console.WriteLine("call history: contact={0} {1} ({2}) ringing={3}s speaking={4}s success={5}",
                history.ContactFirstName, history.ContactLastName, history.ContactPhoneNumber, history.TimeRinging, history.TimeSpeaking, history.Success);

            monitor.Shutdown();
            socketClient.Stop();
            socketServer.Stop();
            pbx.Stop();
            return 0;
        }

        /// <summary>What the console's client receives.</summary>
        private static void OnEvent(object message)
        {
            CGenericEvent genericEvent = message as CGenericEvent;
            if (genericEvent == null || genericEvent.genericCallEvent == null)
            {
                return;
            }
            foreach (CGenericCCo cco in genericEvent.genericCallEvent)
            {
                CGenericConnection connection = cco.m_Connections[0];
                // m_Users can be null, and then the caller fields print empty.
                CGenericUser party = connection.m_Users != null ? connection.m_Users[0] : null;
                // Only the first 8 characters of the user guid are shown. A Guid string is 36
                // characters long.
                Console.WriteLine("client event: user={0} call={1} device={2} state={3} caller={4} {5} ({6}, {7})",
                    genericEvent.userGuid == null ? "" : genericEvent.userGuid.Substring(0, 8), cco.m_ccoId, connection.m_deviceNumber, connection.m_currentState,
                    party?.Firstname, party?.Lastname, party?.Company, party?.m_publicUserNumber);
            }
            // Only events with call data reach the list.
            lock (s_events) { s_events.Add(genericEvent); }
            s_eventReceived.Set();
        }

        private static void WaitEvent(EConnectionState state)
        {
            Wait(() =>
            {
                lock (s_events)
                {
                    // WaitEvent's lambda needs no null check on genericCallEvent, because OnEvent
                    // stores only events that have it. Every event received so far is searched,
                    // not only new ones.
                    return s_events.Any(e => e.genericCallEvent.Any(c => c.m_Connections[0].m_currentState == state));
                }
            }, state.ToString());
        }

        private static void Wait(Func<bool> done, string what)
        {
            // With a 15 s deadline and a 50 ms sleep, the condition is checked about 300 times
            // before the timeout.
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!done())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("no " + what);
                }
                Thread.Sleep(50);
            }
        }
    }
}
