/*
 * Manages one PBX link's network connection and the set of devices registered on it. The
 * constructor derives the target endpoint from the link, pointing three gateway-backed PBX types
 * at a configured or loopback endpoint and keeping their real address aside. Start and Restart run
 * Connect on a separate thread and join it, then mark the provider UP and call DelayedLogin.
 * Connect chooses the transport by PBX type: a retrying TCP connect that waits for Login before
 * starting ReceivePdu, a listener with one receive thread per accepted client, a bound UDP socket,
 * or a thread that only runs Login. Stop aborts those threads and closes every socket and the
 * listener; the receive, login and send methods here are empty hooks for derived providers.
 */
namespace Telvirex.TWS.Server
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Collections;

    using Telvirex.TWS.GenericClass;
    using TWS_Context;

    using TWS_Constants;
    using DorsaLix;
    using TWS_Logger;


    /// <summary>
    /// Wraps a socket returned by TcpListener.AcceptSocket as a TcpClient, so an accepted
    /// connection can be handed to a receive thread together with the thread serving it.
    /// </summary>
    public class myTcpClient : TcpClient
    {
        /// <summary>
        /// Set by AcceptUaCSTAClientThread to the background thread that runs
        /// ReceivePduFormEndPoint with this client as its argument.
        /// </summary>
        public System.Threading.Thread myThread = null;

        public myTcpClient(System.Net.Sockets.Socket s)
        {
            ReceiveBufferSize = 16384;
            SendBufferSize = 16384;
            this.Client = s;
        }

        /// <summary>
        /// The `as` cast yields null when the local endpoint is not an IPEndPoint, so callers must
        /// check the result.
        /// </summary>
        public IPEndPoint getIpEndPoint()
        {
            return Client.LocalEndPoint as IPEndPoint;
        }

        public string remoteEndPoint()
        {
            return Client.RemoteEndPoint.ToString();
        }
    }

    /// <summary>
    /// Base provider: holds the connection state shared by the connect, receive and stop threads,
    /// and answers Start, Restart, Stop and Shutdown requests.
    /// </summary>
    public class CGenericProvider : IGenericProvider
    {
        /// <summary>
        /// Main socket, shared by Connect, Stop and m_Connected. The async TCP loop replaces it
        /// after each failed attempt, the PBX_SIP_ED5 branch points it at the UDP client's socket,
        /// and Stop sets it to null.
        /// </summary>
        protected System.Net.Sockets.Socket s;
        protected TcpClient tcpClient;
        protected UdpClient udpClient;

        /// <summary>
        /// Created only by Connect's PBX_UCA_CSTA_ED3 branch; AcceptUaCSTAClientThread reads from
        /// it, and Stop stops it.
        /// </summary>
        public System.Net.Sockets.TcpListener tcpUaCSTAListener;

        protected Thread thAcceptUaCSTA = null;

        protected IPAddress host;

        private IPEndPoint p_endPoint;
        public System.Net.IPEndPoint endPoint
        {
            get { return p_endPoint; }
            set { p_endPoint = value; }
        }

        protected Thread oThRead = null;
        protected Thread oThReadStart = null;

        /// <summary>
        /// m_msOut is built over the fixed 2048-byte m_PduOut array, so it cannot grow; writing
        /// past 2048 bytes through m_bwOut throws NotSupportedException.
        /// </summary>
        protected MemoryStream m_msOut;
        protected BinaryWriter m_bwOut;
        protected Byte[] m_PduOut = new Byte[2048];

        public int m_DeconnexionNumber;
        public bool m_ConnectedStateForOtherPBX = false;

        public event ProviderEventHandler ProviderEvent;

        /// <summary>
        /// The four listed types report connected whatever the socket's state, PBX_GROUP reports
        /// m_ConnectedStateForOtherPBX, and every other type needs a non-null socket whose
        /// Connected flag is true.
        /// </summary>
        public bool m_Connected
        {
            get
            {
                switch (m_pbxType)
                {
                    case EPbxType.PBX_UCA_CSTA_ED3:
                    case EPbxType.PBX_SIP_ED5:
                    case EPbxType.PBX_HTTP:
                    case EPbxType.PBX_SIP_ED5_NP:
                        return true;
                    case EPbxType.PBX_GROUP:
                        return m_ConnectedStateForOtherPBX;
                    default:
                        return (s != null) && (s.Connected == true);
                }
            }
        }

        private EProviderStatus p_Status;
        public EProviderStatus m_Status
        {
            get { return p_Status; }
            set { p_Status = value; }
        }
        public event RestartEvent m_RestartEvent;
        /// <summary>
        /// Raised by Restart with m_Id before its reconnect delay starts.
        /// </summary>
        public event DisconnectedEvent m_DisconnectedEvent;

        private String p_Id;
        public String m_Id
        {
            get { return p_Id; }
            set { p_Id = value; }
        }

        private String p_sipDomain;
        public String m_sipDomain
        {
            get { return p_sipDomain; }
            set { p_sipDomain = value; }
        }

        /// <summary>
        /// Label used in every trace line, built once in the constructor from the domain name and
        /// the link's Ip and Port after any gateway redirection.
        /// </summary>
        public String m_szId;
        public String m_szDomain;

        private int p_maxDevices;
        public int m_maxDevices
        {
            get { return p_maxDevices; }
            set { p_maxDevices = value; }
        }

        /// <summary>
        /// Live count of m_Devices. AddDevice compares it with m_maxDevices.
        /// </summary>
        public int m_curDevices
        {
            get { return m_Devices.Count; }
        }
        /// <summary>
        /// Used as a set: the keys are device names and every value is null. AddDevice and
        /// RemoveDevice change it only under lock(this).
        /// </summary>
        private Hashtable m_Devices;
        protected bool m_ResynchronizeNeeded;
        /// <summary>
        /// Auto-reset: each Login call releases exactly one Connect thread blocked in WaitOne after
        /// a successful TCP connect, and the event then resets for the next connection.
        /// </summary>
        AutoResetEvent m_evtConnected;

        private int p_tosValue;
        public int m_tosValue
        {
            get { return p_tosValue; }
            set { p_tosValue = value; }
        }

        [NonSerialized] private EPbxType p_pbxType;
        public EPbxType m_pbxType { get { return p_pbxType; } set { p_pbxType = value; } }

        [NonSerialized] private int p_PbxVersion;
        public int m_PbxVersion { get { return p_PbxVersion; } set { p_PbxVersion = value; } }

        [NonSerialized] private EProtocol p_ProtocolType;
        public EProtocol m_ProtocolType { get { return p_ProtocolType; } set { p_ProtocolType = value; } }

        [NonSerialized] private EProcoleSubType p_ProtocolSubType;
        public EProcoleSubType m_ProtocolSubType { get { return p_ProtocolSubType; } set { p_ProtocolSubType = value; } }

        [NonSerialized]
        public CPbxLink m_pbxLink;

        [NonSerialized]
        public CDomain m_domain;

        [NonSerialized]
        public int m_SendAudit;
        [NonSerialized]
        public int m_RecvAudit;
        [NonSerialized]
        public int m_AuditLost;

        /// <summary>
        /// For the three gateway types, these hold the link's own address from before the
        /// constructor or updateProperties pointed the link at the gateway.
        /// </summary>
        [NonSerialized]
        protected int remotePort;
        [NonSerialized]
        protected String remoteIp;

        /// <summary>
        /// Read from the "&lt;domain name&gt;-StartBinaryPduTrace" parameter, false when the
        /// parameter is absent.
        /// </summary>
        [NonSerialized]
        protected bool bBinaryPduTrace;

        [NonSerialized]
        protected FileStream writeBinaryFile;
        [NonSerialized]
        protected BinaryWriter writeBinaryTrace;

        /// <summary>
        /// Milliseconds to wait between failed connect attempts and before Restart reconnects:
        /// 60000 is one minute.
        /// </summary>
        [NonSerialized]
        private int retryConnectionTimer = 60000;

        /// <summary>
        /// Last local endpoint in use: the connected TCP socket's, the UDP bind endpoint, or, for
        /// PBX_UCA_CSTA_ED3, the endpoint of whichever client was accepted most recently.
        /// </summary>
        public System.Net.IPEndPoint localEndPoint;

        /// <summary>
        /// Maps each accepted client's remote endpoint string (address:port) to its Socket. It is
        /// created only for PBX_UCA_CSTA_ED3, so it stays null for other types and Stop skips it.
        /// </summary>
        [NonSerialized]
        public System.Collections.Hashtable m_uaCSTAEndPoint;

        /// <summary>
        /// Read only for PBX_HTTP, from the HTTPProvider-DirectRoute parameter scoped to the link's
        /// domain GUID; false by default.
        /// </summary>
        [NonSerialized]
        public bool m_httpDirectRoot;


        /// <summary>
        /// Guards the async TCP branch of Connect so only one connect loop builds and replaces s at
        /// a time. It is cleared when that loop ends, on a thread abort, and in Stop.
        /// </summary>
        [NonSerialized]
        public bool m_connectingProcessOn;

        [NonSerialized]
        public CRestartProvider m_restarter;

        /// <summary>
        /// Manual-reset: Connect resets it before each BeginConnect and blocks on it, and
        /// ConnectCallback sets it once the attempt completes.
        /// </summary>
        [NonSerialized]
        public System.Threading.ManualResetEvent m_connectionAllDone = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Builds the provider from the link; the CPbxLink passed in is modified in place for
        /// gateway types, so the caller sees the redirected Ip and Port.
        /// </summary>
        public CGenericProvider(String id, CPbxLink pbxLink, CDomain domain)
        {
            try
            {
                m_pbxLink = pbxLink;
                m_pbxType = pbxLink.PbxType;
                ClTrace.WriteLine("CGenericProvider()->CGenericProvider(): domain ={0}", domain.Name);

                m_domain = domain;
                // The parameter key is prefixed with the domain name, so binary PDU tracing is
                // enabled per domain.
                bBinaryPduTrace = CContext.Controllers.Parameters.GetValue<bool>(domain.Name + "-StartBinaryPduTrace", false, null, null);

                // Each gateway block saves the real PBX address, then aims the link at the
                // gateway. The IP comes from an app setting or falls back to loopback; the port
                // comes from an app setting or falls back to that type's fixed default. With
                // neither setting, a PBX_MITAI link ends up on loopback, port 2556.
                if (m_pbxLink.PbxType == EPbxType.PBX_CISCO_TAPI_LEGACY)
                {
                    remoteIp = pbxLink.Ip;
                    remotePort = pbxLink.Port;

                    pbxLink.Ip = "127.0.0.1";
                    if (System.Configuration.ConfigurationManager.AppSettings["CiscoServerIp"] != null)
                    {
                        pbxLink.Ip = System.Configuration.ConfigurationManager.AppSettings["CiscoServerIp"];
                    }

                    pbxLink.Port = 2555;
                    if (System.Configuration.ConfigurationManager.AppSettings["CiscoServerPort"] != null)
                    {
                        pbxLink.Port = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["CiscoServerPort"]);
                    }
                }

                if (m_pbxLink.PbxType == EPbxType.PBX_MITAI)
                {
                    remoteIp = pbxLink.Ip;
                    remotePort = pbxLink.Port;

                    pbxLink.Ip = "127.0.0.1";
                    if (System.Configuration.ConfigurationManager.AppSettings["MitaiServerIp"] != null)
                    {
                        pbxLink.Ip = System.Configuration.ConfigurationManager.AppSettings["MitaiServerIp"];
                    }

                    pbxLink.Port = 2556;
                    if (System.Configuration.ConfigurationManager.AppSettings["MitaiServerPort"] != null)
                    {
                        pbxLink.Port = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["MitaiServerPort"]);
                    }
                }

                if (m_pbxLink.PbxType == EPbxType.PBX_ASTERISK)
                {
                    remoteIp = pbxLink.Ip;
                    remotePort = pbxLink.Port;

                    pbxLink.Ip = "127.0.0.1";
                    if (System.Configuration.ConfigurationManager.AppSettings["AsteriskServerIp"] != null)
                    {
                        pbxLink.Ip = System.Configuration.ConfigurationManager.AppSettings["AsteriskServerIp"];
                    }

                    pbxLink.Port = 2557;
                    if (System.Configuration.ConfigurationManager.AppSettings["AsteriskServerPort"] != null)
                    {
                        pbxLink.Port = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["AsteriskServerPort"]);
                    }
                }


                // Only this type accepts incoming client connections, so only it needs the table
                // of accepted sockets.
                if (m_pbxLink.PbxType == EPbxType.PBX_UCA_CSTA_ED3)
                {
                    m_uaCSTAEndPoint = new System.Collections.Hashtable();
                }

                if (m_pbxLink.PbxType == EPbxType.PBX_HTTP)
                {
                    m_httpDirectRoot = CContext.Controllers.Parameters.GetValue<bool>("HTTPProvider-DirectRoute", false, pbxLink.DomainGuid, "TWS-SRV");
                    CLogger.Info("HTTPProvider-DirectRoute - {0} : {1}", pbxLink.DomainGuid, m_httpDirectRoot);
                }

                // Uses the possibly redirected Ip and Port, so all gateway providers in one domain
                // with the same settings get the same label.
                m_szId = domain.Name + "-" + pbxLink.Ip + "-" + pbxLink.Port;

                m_Id = pbxLink.Guid;
                m_szDomain = pbxLink.DomainGuid;
                m_maxDevices = pbxLink.Capacity;
                m_Devices = new Hashtable();
                ClTrace.WriteLine("CGenericProvider->CGenericProvider(): Id {0}, maxDev: {1}", m_szId, m_maxDevices);
                m_Status = EProviderStatus.RESTARTING;
                // IPAddress.Parse accepts only a literal address, not a host name. A
                // FormatException here, or from Convert.ToInt32 on a bad port setting, goes to the
                // catch below and leaves the remaining fields unset.
                host = IPAddress.Parse(pbxLink.Ip);
                endPoint = new IPEndPoint(host, pbxLink.Port);
                // The writer shares the same fixed buffer through the stream, so PDUs built with
                // m_bwOut land directly in m_PduOut.
                m_msOut = new MemoryStream(m_PduOut);
                m_bwOut = new BinaryWriter(m_msOut);
                m_DeconnexionNumber = 0;
                m_RestartEvent = null;
                // Ends DOWN. The RESTARTING value set a few steps earlier never stays in place
                // once construction completes.
                m_Status = EProviderStatus.DOWN;
                m_tosValue = 0;
                m_evtConnected = new AutoResetEvent(false);
            }
            catch (Exception e)
            {
                // m_szId may still be null here if the failure happened before it was built; that
                // case does not throw, because a null format argument is printed as empty text.
                ClTrace.WriteLine("CProvider({0})->Exception: {1}", m_szId, e.Message);
                ClTraceEvt.WriteEvt("CProvider({0})->Exception : \n{1}\n{2}\n{3}", System.Diagnostics.EventLogEntryType.Error, m_szId, e.Message, e.Source, e.StackTrace);
            }
        }


        /// <summary>
        /// Reapplies a changed link and returns true only when the effective endpoint moved. For
        /// gateway types it compares the redirected endpoint, so a change in the PBX's own address
        /// alone returns false. Example: if the current endpoint port is 2557 and the port setting
        /// now reads 2600, the result is true.
        /// </summary>
        public virtual bool updateProperties(CPbxLink pbxLink)
        {
            bool ConnectionChanged = false;
            m_pbxLink = pbxLink;

            // The same gateway as the constructor's: its settings, else the local default.
            if (m_pbxLink.PbxType == EPbxType.PBX_CISCO_TAPI_LEGACY || m_pbxLink.PbxType == EPbxType.PBX_MITAI || m_pbxLink.PbxType == EPbxType.PBX_ASTERISK)
            {
                string gateway = m_pbxLink.PbxType == EPbxType.PBX_CISCO_TAPI_LEGACY ? "Cisco" : (m_pbxLink.PbxType == EPbxType.PBX_MITAI ? "Mitai" : "Asterisk");
                remoteIp = pbxLink.Ip;
                remotePort = pbxLink.Port;

                // The null-coalescing operator gives the same result as the constructor's
                // check-then-assign: the setting when present, else loopback.
                pbxLink.Ip = System.Configuration.ConfigurationManager.AppSettings[gateway + "ServerIp"] ?? "127.0.0.1";
                pbxLink.Port = m_pbxLink.PbxType == EPbxType.PBX_CISCO_TAPI_LEGACY ? 2555 : (m_pbxLink.PbxType == EPbxType.PBX_MITAI ? 2556 : 2557);
                if (System.Configuration.ConfigurationManager.AppSettings[gateway + "ServerPort"] != null)
                {
                    pbxLink.Port = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings[gateway + "ServerPort"]);
                }
            }

            m_Id = pbxLink.Guid;
            m_szDomain = pbxLink.DomainGuid;
            m_maxDevices = pbxLink.Capacity;
            ClTrace.WriteLine("CGenericProvider->updateProperties(): Id {0}, maxDev: {1}", m_szId, m_maxDevices);
            // The IP comparison is textual, against host.ToString(), so an equal address written
            // in a different form also counts as a change.
            if ((host.ToString() != pbxLink.Ip) || (endPoint.Port != pbxLink.Port))
            {
                ConnectionChanged = true;
            }
            host = IPAddress.Parse(pbxLink.Ip);
            endPoint = new IPEndPoint(host, pbxLink.Port);
            return ConnectionChanged;
        }


        /// <summary>
        /// Logs the exception message to the trace and the full message, source and stack to the
        /// event log. Because source is spliced into the format string, it must contain no braces.
        /// </summary>
        private void writeException(Exception ex, string source)
        {
            ClTrace.WriteLine("CGenericProvider({0})->" + source + "->Exception: {1}", m_szId, ex.Message);
            ClTraceEvt.WriteEvt("CGenericProvider({0})->" + source + "->Exception:: {1}\n{2}\n{3}", System.Diagnostics.EventLogEntryType.Error, m_szId, ex.Message, ex.Source, ex.StackTrace);
        }
        /// <summary>
        /// Stops the restarter first (except for PBX_UCA_CSTA_ED3_NP), so it does not start a new
        /// connection while Stop tears this one down.
        /// </summary>
        public virtual void Shutdown()
        {
            ClTrace.WriteLine("CGenericProvider({0})->Shutdown()", m_szId);
            if (m_restarter != null)
            {
                if (m_pbxType != EPbxType.PBX_UCA_CSTA_ED3_NP)
                {
                    m_restarter.Shutdown();
                }
            }

            Stop();
        }


        /// <summary>
        /// A device already present is not added again. The capacity warning fires only when the
        /// count equals m_maxDevices exactly; adding is never refused. Example: with a maximum of
        /// 2, the second distinct device logs "Full" and a third is still stored, with no new
        /// warning.
        /// </summary>
        public void AddDevice(String device)
        {
            lock (this)
            {
                if (!m_Devices.Contains(device))
                {
                    ClTrace.WriteLine("CGenericProvider({0})->AddDevice({1})", m_szId, device);
                    m_Devices.Add(device, null);
                }

                if (m_curDevices == m_maxDevices)
                {
                    ClTrace.WriteLine("CGenericProvider({0})->Full: {1}", m_szId, m_maxDevices);
                    ClTraceEvt.WriteEvt("CGenericProvider({0})->Full : {1}", System.Diagnostics.EventLogEntryType.Warning, m_szId, m_maxDevices);
                }
            }
        }


        /// <summary>
        /// Removing a device that is not registered does nothing.
        /// </summary>
        public void RemoveDevice(String device)
        {
            lock (this)
            {
                if (m_Devices.Contains(device))
                {
                    ClTrace.WriteLine("CGenericProvider({0})->RemoveDevice({1})", m_szId, device);
                    m_Devices.Remove(device);
                }
            }
        }


        /// <summary>
        /// Returns at once if a receive or login thread already exists. A capacity of -1 marks the
        /// provider as disabled: its status stays RESTARTING and nothing connects. Otherwise the
        /// caller is blocked until Connect returns, which for the TCP branches means until a
        /// connection is made or the thread is aborted.
        /// </summary>
        public virtual void Start()
        {
            if (oThRead != null)
            {
                return;
            }
            m_Status = EProviderStatus.RESTARTING;
            if (m_maxDevices == -1)
            {
                return;
            }
            ClTrace.WriteLine("CGenericProvider({0})->Start()", m_szId);
            try
            {
                ClTrace.WriteLine("CGenericProvider({0})->WaitforConnection()", m_szId);
                oThReadStart = new System.Threading.Thread(new ThreadStart(Connect));
                oThReadStart.IsBackground = true;
                oThReadStart.Start();
                oThReadStart.Join();      // Wait for all connections
                ClTrace.WriteLine("CGenericProvider({0})->WaitforConnectionJoined()->Joined", m_szId);
                // Send login after all conenctions established
                m_Status = EProviderStatus.UP;
                DelayedLogin();
            }
            catch (Exception e)
            {
                writeException(e, "Start");
            }
            ClTrace.WriteLine("CGenericProvider({0})->Started()", m_szId);
        }


        /// <summary>
        /// Raises m_DisconnectedEvent, waits retryConnectionTimer, reconnects on a joined thread,
        /// then waits a type-dependent delay before marking UP, calling DelayedLogin and raising
        /// m_RestartEvent. Example: PBX_SIP_ED5 is not in the list below, so it waits 60 s, then
        /// whatever time Connect takes, then 20 s more.
        /// </summary>
        public virtual void Restart()
        {
            ClTrace.WriteLine("CGenericProvider({0})->Restart()", m_szId);
            ClTraceEvt.WriteEvt("CGenericProvider({0})->Restart()", System.Diagnostics.EventLogEntryType.Error, m_szId);

            m_Status = EProviderStatus.RESTARTING;
            if (m_maxDevices == -1)
            {
                return;
            }
            if (m_DisconnectedEvent != null)
            {
                m_DisconnectedEvent(m_Id);
            }
            try
            {
                System.Threading.Thread.Sleep(retryConnectionTimer);
                oThReadStart = new System.Threading.Thread(new ThreadStart(Connect));
                oThReadStart.IsBackground = true;
                oThReadStart.Start();
                oThReadStart.Join();      // Wait for connections
                // Types in this list get no extra delay, except the legacy TAPI gateway type,
                // which waits 60 s in the branch below. Every type outside the list waits 20 s.
                if ((m_pbxType != EPbxType.PBX_CSTA) &&
                    (m_pbxType != EPbxType.PBX_NONE) &&
                    (m_pbxType != EPbxType.PBX_SIP_ED4_NP) &&
                    (m_pbxType != EPbxType.PBX_MITAI) &&
                    (m_pbxType != EPbxType.PBX_TAPI) &&
                    (m_pbxType != EPbxType.BROKER) &&
                    (m_pbxType != EPbxType.PBX_UCA_CSTA_ED5) &&
                    (m_pbxType != EPbxType.PBX_UCA_CSTA_ED3_NP) &&
                    (m_pbxType != EPbxType.PBX_SIP_ED4) &&
                    (m_pbxType != EPbxType.PBX_SIP_ED3) &&
                    (m_pbxType != EPbxType.PBX_SIP_ED3_NP) &&
                    (m_pbxType != EPbxType.PBX_CISCO_TAPI_LEGACY) &&
                    (m_pbxType != EPbxType.PBX_UCA_CSTA_ED4) &&
                    (m_pbxType != EPbxType.PBX_SKILL) &&
                    (m_pbxType != EPbxType.PBX_SIP_ED3_UPDATE))
                {
                    // Send login after all conenctions established
                    ClTrace.WriteLine("CGenericProvider({0})->Waiting before send m_RestartEvent()", m_szId);
                    System.Threading.Thread.Sleep(20000);
                    m_Status = EProviderStatus.UP;
                    DelayedLogin();
                    if (m_RestartEvent != null)
                    {
                        m_RestartEvent(m_Id);
                    }
                }
                else
                {
                    if (m_pbxType == EPbxType.PBX_CISCO_TAPI_LEGACY)
                    {
                        // Send login after all conenctions established
                        ClTrace.WriteLine("CGenericProvider({0})->Waiting before send m_RestartEvent()", m_szId);
                        System.Threading.Thread.Sleep(60000);
                        m_Status = EProviderStatus.UP;
                        DelayedLogin();
                        if (m_RestartEvent != null)
                        {
                            m_RestartEvent(m_Id);
                        }
                    }
                    else
                    {
                        // Send login after all conenctions established
                        m_Status = EProviderStatus.UP;
                        DelayedLogin();
                        if (m_RestartEvent != null)
                        {
                            m_RestartEvent(m_Id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                writeException(e, "Restart");
            }
            ClTrace.WriteLine("CGenericProvider({0})->ReStarted()", m_szId);
        }


        /// <summary>
        /// Does nothing when the capacity is -1. Otherwise it sets STOP, aborts the connect and
        /// receive threads, and closes the socket before joining the threads (5 s each), because a
        /// thread blocked in a socket call is woken by the close rather than by the abort. It then
        /// stops the listener and closes the accepted sockets.
        /// </summary>
        public virtual void Stop()
        {
            if (m_maxDevices == -1)
            {
                return;
            }
            ClTrace.WriteLine("CGenericProvider({0})->Stop()", m_szId);
            try
            {
                m_Status = EProviderStatus.STOP;

                if (oThReadStart != null || oThRead != null)
                {
                    if (oThReadStart != null) oThReadStart.Abort();
                    if (oThRead != null) oThRead.Abort();

                    if (s != null)
                    {
                        try
                        {
                            s.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                            s.Close();
                        }
                        catch (Exception e)
                        {
                            writeException(e, "socket Shutdown");
                        }
                    }

                    s = null;
                    if (oThReadStart != null) oThReadStart.Join(5000);
                    if (oThRead != null) oThRead.Join(5000);

                    m_connectingProcessOn = false;
                }

                if (tcpUaCSTAListener != null)
                {
                    tcpUaCSTAListener.Stop();
                }

                if (m_uaCSTAEndPoint != null)
                {
                    // Close errors on individual accepted sockets are ignored, so one bad socket
                    // does not stop the others from closing or the table from clearing.
                    foreach (System.Net.Sockets.Socket socket in m_uaCSTAEndPoint.Values)
                    {
                        try
                        {
                            socket.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }

                    m_uaCSTAEndPoint.Clear();
                }
            }
            catch (Exception e)
            {
                writeException(e, "Stop");
            }

            ClTrace.WriteLine("CGenericProvider({0})->Stopped()", m_szId);
        }


        /// <summary>
        /// The base version only releases Connect, which blocks on m_evtConnected after a TCP
        /// connect. An override that does not set this event leaves Connect waiting forever and the
        /// receive thread never starts.
        /// </summary>
        public virtual void Login()
        {
            m_evtConnected.Set();
        }


        /// <summary>
        /// Hook that Start and Restart call after Connect has joined and the status is UP; empty
        /// here.
        /// </summary>
        public virtual void DelayedLogin()
        {
        }

        /// <summary>
        /// Completion callback for BeginConnect. AsyncState is the socket passed in, and the set
        /// releases Connect's wait. An EndConnect failure, such as a refused connection, is only
        /// logged here; Connect sees it only as s.Connected being false.
        /// </summary>
        public void ConnectCallback(IAsyncResult ar)
        {

            System.Net.Sockets.Socket clientSocket = null;
            try
            {
                clientSocket = (System.Net.Sockets.Socket)ar.AsyncState;
                m_connectionAllDone.Set();
                clientSocket.EndConnect(ar);
            }
            catch (Exception e)
            {
                CLogger.Error(e, "CGenericProvider({0})->ConnectCallback({1})->EndConnect", m_szId, (clientSocket != null) ? clientSocket.Connected.ToString() : "null");
            }
        }

        /// <summary>
        /// Runs on the thread created by Start or Restart, which joins it, so how long it blocks
        /// decides how long those methods take.
        /// </summary>
        public virtual void Connect()
        {
            
            // The TCP types not excluded here use the asynchronous loop. PBX_SIP_ED3,
            // PBX_SIP_ED3_NP and PBX_UCA_CSTA_ED3_SPLIT fall through to the synchronous loop in
            // the final else.
            if ((m_pbxType != EPbxType.PBX_SIP_ED3) &&
                (m_pbxType != EPbxType.PBX_SIP_ED3_NP) &&
                (m_pbxType != EPbxType.PBX_UCA_CSTA_ED3_SPLIT) &&
                (m_pbxType != EPbxType.PBX_UCA_CSTA_ED3) &&
                (m_pbxType != EPbxType.PBX_SIP_ED5) &&
                (m_pbxType != EPbxType.PBX_APPLICATION_CALL))
            {
                ClTrace.WriteLine("CGenericProvider({0})->Socket m_connectingProcessOn = {1}", m_Id, m_connectingProcessOn);
                // A second call while a loop is already running skips connecting entirely and
                // returns without touching s.
                if (!m_connectingProcessOn)
                {
                    m_connectingProcessOn = true;
                    s = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    s.Blocking = true;

                    s.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
                    ClTrace.WriteLine("CGenericProvider->Socket({0})->Option NoDelay({1})", m_Id, s.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug));
                    // The type-of-service option is set only for a positive value, so the default
                    // of 0 leaves the system's setting unchanged.
                    if (m_tosValue > 0)
                    {
                        s.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.TypeOfService, m_tosValue);
                    }
                    ClTrace.WriteLine("CGenericProvider->Socket({0})->Option TypeOfService({1})", m_Id, s.GetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.TypeOfService));

                    // Each round waits for the async attempt to finish, then either logs in and
                    // starts the receive thread or replaces the socket. On failure it sleeps 60 s
                    // before retrying.
                    while (s.Connected == false)
                    {
                        ClTrace.WriteLine("CGenericProvider({0})->Connect()", m_Id);
                        try
                        {
                            m_connectionAllDone.Reset();
                            Console.WriteLine("Establishing Connection to {0}", host);

                            s.BeginConnect(endPoint,
                                new AsyncCallback(ConnectCallback),
                                s);

                            // Bloque jusqu'a ce que la connexion soit établit...
                            m_connectionAllDone.WaitOne();

                            if (s.Connected == true)
                            {
                                if ((s != null) && (s.Connected == true))
                                {
                                    localEndPoint = s.LocalEndPoint as IPEndPoint;
                                    // Login must set m_evtConnected before the wait below returns,
                                    // so the receive thread starts only after the login step.
                                    this.Login();
                                    m_evtConnected.WaitOne();

                                }

                                oThRead = new System.Threading.Thread(new ThreadStart(ReceivePdu));
                                oThRead.IsBackground = true;
                                oThRead.Start();
                                m_Status = EProviderStatus.UP;

                            }
                            else
                            {
                                // A socket whose connect attempt failed is discarded and a fresh
                                // one takes its place for the next round; the options set above do
                                // not carry over to it.
                                s = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // The runtime rethrows a ThreadAbortException at the end of this catch
                            // block, so the code after the loop never runs. That is why the flag
                            // is cleared here.
                            m_connectingProcessOn = false;
                            try
                            {
                                s.Disconnect(true);
                                CLogger.Warn("CGenericProvider({0})->Connect({1})->ThreadAbort", m_Id, s.Connected);
                            }
                            catch (Exception e)
                            {
                                CLogger.Error(e, "CGenericProvider({0})->Connect()->Disconnect", m_Id);
                            }
                            break;
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                s.Disconnect(true);
                                CLogger.Error(e, "CGenericProvider({0})->Connect({1})->Exception", m_szId, s.Connected.ToString());
                            }
                            catch (Exception x)
                            {
                                CLogger.Error(x, "CGenericProvider({0})->Connect({1})->Disconnect", m_szId, s.Connected.ToString());
                            }
                        }

                        // Only reached without a connection, either after a failed attempt or
                        // after an exception. Example: against a refused port, attempts come about
                        // once a minute.
                        if (s.Connected == false)
                        {
                            System.Threading.Thread.Sleep(retryConnectionTimer);
                        }
                    }
                    m_connectingProcessOn = false;
                    ClTrace.WriteLine("CGenericProvider({0})->Socket END m_connectingProcessOn = {1}", m_Id, m_connectingProcessOn);
                }
            }
            else if (m_pbxType == EPbxType.PBX_APPLICATION_CALL)
            {
                // No socket is opened for this type; the thread only runs Login, and its existence
                // makes a later Start return early.
                oThRead = new System.Threading.Thread(new ThreadStart(Login));
                oThRead.IsBackground = true;
                oThRead.Start();
            }
            else if (m_pbxType == EPbxType.PBX_UCA_CSTA_ED3)
            {
                try
                {
                    // Listens on all local addresses at the link's port. Connect returns as soon
                    // as the accept thread is running, so Start does not wait for any client.
                    tcpUaCSTAListener = new System.Net.Sockets.TcpListener(IPAddress.Any, m_pbxLink.Port);
                    tcpUaCSTAListener.Start();
                    this.thAcceptUaCSTA = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(AcceptUaCSTAClientThread));
                    this.thAcceptUaCSTA.IsBackground = true;
                    this.thAcceptUaCSTA.Start(this);
                }
                catch (Exception e)
                {
                    ClTrace.WriteLine("CGenericProvider({0})->Connect()->Exception: {1}", m_szId, e.Message);
                }
            }

            else if (m_pbxType == EPbxType.PBX_SIP_ED5)
            {
                try
                {
                    // The local address to receive on: the SipEd5LocalIp setting, else the default.
                    IPAddress myipaddr = IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["SipEd5LocalIp"] ?? "192.168.111.24");
                    // Binds the UDP client to port 5090 on that address. s is set to the UDP
                    // socket so m_Connected and Stop act on it. The status goes UP at once,
                    // without calling Login.
                    localEndPoint = new IPEndPoint(myipaddr, 5090);

                    udpClient = new UdpClient(localEndPoint);
                    s = udpClient.Client;

                    m_Status = EProviderStatus.UP;

                    oThRead = new System.Threading.Thread(new ThreadStart(ReceivePdu));
                    oThRead.IsBackground = true;
                    oThRead.Start();
                }
                catch (Exception e)
                {
                    ClTrace.WriteLine("CGenericProvider({0})->Connect()->Exception: {1}", m_szId, e.Message);
                }
            }

            else
            {
                tcpClient = new System.Net.Sockets.TcpClient();
                s = tcpClient.Client;
                // The synchronous loop keeps reusing this one socket, has no m_connectingProcessOn
                // guard, and sleeps only when Connect throws, for example with a SocketException
                // on a refused connection.
                s.Blocking = true;

                s.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
                ClTrace.WriteLine("CGenericProvider->Socket({0})->op-Option NoDelay({1})", m_Id, s.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug));
                if (m_tosValue > 0)
                {
                    s.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.TypeOfService, m_tosValue);
                }
                ClTrace.WriteLine("CGenericProvider->Socket({0})->op-Option TypeOfService({1})", m_Id, s.GetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.TypeOfService));

                while (s.Connected == false)
                {
                    ClTrace.WriteLine("CGenericProvider({0})->op-Connect()", m_Id);
                    try
                    {
                        s.Connect(endPoint);
                        if (s.Connected == true)
                        {
                            ClTrace.WriteLine("CGenericProvider({0})->op-Connect({1})", m_Id, s.Connected);
                            if ((s != null) && (s.Connected == true))
                            {
                                localEndPoint = s.LocalEndPoint as IPEndPoint;
                                this.Login();
                                m_evtConnected.WaitOne();
                            }
                            oThRead = new System.Threading.Thread(new ThreadStart(ReceivePdu));
                            oThRead.IsBackground = true;
                            oThRead.Start();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        ClTrace.WriteLine("CGenericProvider({0})->op-Connect()->ThreadAbort", m_Id);
                        break;
                    }
                    catch (Exception e)
                    {
                        ClTrace.WriteLine("CGenericProvider({0})->op-Connect()->Exception: {1}", m_szId, e.Message);
                        System.Threading.Thread.Sleep(retryConnectionTimer);
                    }
                }
            }
            // PBX_UCA_CSTA_ED3 has no single socket, and the PBX_APPLICATION_CALL branch may leave
            // s null; in both cases the summary log is skipped.
            if ((m_pbxLink.PbxType != EPbxType.PBX_UCA_CSTA_ED3) && (s != null))
            {
                ClTrace.WriteLine("CGenericProvider->Connected: {0}-{1}", m_szId, s.Connected);
                ClTraceEvt.WriteEvt("CGenericProvider->Connected: {0}-{1}", System.Diagnostics.EventLogEntryType.Information, m_szId, s.Connected);
            }
        }

        /// <summary>
        /// Raises ProviderEvent only when there are subscribers, passing this provider as the
        /// sender.
        /// </summary>
        public virtual void OnEvent(ProviderEventArgs e)
        {
            if (ProviderEvent != null)
            {
                ProviderEvent(this, e);
            }
        }


        /// <summary>
        /// Accept loop for PBX_UCA_CSTA_ED3. Each accepted socket gets its own myTcpClient and a
        /// background thread running ReceivePduFormEndPoint. The loop ends on the first exception,
        /// which is what happens when Stop stops the listener and AcceptSocket fails.
        /// </summary>
        public static void AcceptUaCSTAClientThread(object genericProvider)
        {
            myTcpClient tcpClient;
            System.Net.Sockets.Socket nextServicesSocket;
            CGenericProvider provider = genericProvider as CGenericProvider;
            ClTrace.WriteLine("CGenericProvider->AcceptUaCSTAClientThread()");
            while (true)
            {
                ClTrace.WriteLine("CGenericProvider->AcceptUaCSTAClientThread()");
                try
                {
                    nextServicesSocket = provider.tcpUaCSTAListener.AcceptSocket();
                    tcpClient = new myTcpClient(nextServicesSocket);

                    provider.localEndPoint = tcpClient.Client.LocalEndPoint as IPEndPoint;

                    // A new socket whose remote endpoint string is already a key is not stored, so
                    // Stop will not close it, but it still gets a receive thread.
                    if (!provider.m_uaCSTAEndPoint.Contains(nextServicesSocket.RemoteEndPoint.ToString()))
                    {
                        provider.m_uaCSTAEndPoint.Add(nextServicesSocket.RemoteEndPoint.ToString(), nextServicesSocket);
                    }

                    ClTrace.WriteLine("CGenericProvider->AcceptUaCSTAClientThread({0}-{1})", nextServicesSocket.LocalEndPoint.ToString(), nextServicesSocket.RemoteEndPoint.ToString());
                    tcpClient.myThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(provider.ReceivePduFormEndPoint));
                    tcpClient.myThread.IsBackground = true;
                    tcpClient.myThread.Start(tcpClient);
                }
                catch (Exception e)
                {
                    ClTrace.WriteLine("CGenericProvider->AcceptUaCSTAClientThread()->Exection: {0}", e.Message);
                    break;
                }
            }
            ClTrace.WriteLine("CGenericProvider->AcceptUaCSTAClientThread()->End");
        }

        /// <summary>
        /// Default hook: derived providers that number their requests override this; the base
        /// version returns 0.
        /// </summary>
        public virtual long getNextInvId()
        {
            return 0;
        }

        /// <summary>
        /// This and the other Send and Open overloads below return 0 and do nothing until a derived
        /// provider overrides them.
        /// </summary>
        public virtual long SendPDU(Object m_pdu)
        {
            return 0;
        }

        public virtual long SendPDUFromLCS(Object m_pdu)
        {
            return 0;
        }

        public virtual long SendAdminPDU(Object m_pdu)
        {
            return 0;
        }

        /// <summary>
        /// Base answer is false, so a provider that does not override this never claims a key.
        /// </summary>
        public virtual bool IsMyProvider(object providerKey)
        {
            return false;
        }

        /// <summary>
        /// Body of the receive thread started by Connect; empty here, so that thread ends at once.
        /// </summary>
        public virtual void ReceivePdu()
        {
        }


        /// <summary>
        /// Body of each per-client thread started by AcceptUaCSTAClientThread; the argument is the
        /// myTcpClient for that connection.
        /// </summary>
        public virtual void ReceivePduFormEndPoint(object tcpClient)
        {
        }

        public virtual long SendPDU(byte[] pduEnc)
        {
            return 0;
        }

        public virtual long OpenSipSession(string device, Object objPdu)
        {
            return 0;
        }

        public virtual long OpenSipSessionEd4(string device, Object objPdu)
        {
            return 0;
        }

        /// <summary>
        /// The endpoint parameter hides the endPoint property inside overrides, so an override must
        /// use this.endPoint to reach the provider's own target.
        /// </summary>
        public virtual long OpenSipSessionToEndPoint(string device, Object objPdu, IPEndPoint endPoint)
        {
            return 0;
        }

        public virtual long SendSipPDUToEndPoint(string device, Object objPdu, IPEndPoint endPoint)
        {
            return 0;
        }

        public virtual long SendSipInfoPDU(string device, Object objPdu)
        {
            return 0;
        }

        public virtual long SendSipInvitePDU(string device, Object objPdu)
        {
            return 0;
        }

        public virtual long SendSipReInvitePDU(string device, Object objPdu)
        {
            return 0;
        }

        public virtual long CloseSipSession(string device, Object objPdu)
        {
            return 0;
        }

        public virtual long SendXmlEd3PDU(Object objPdu)
        {
            return 0;
        }

        public virtual long SendXmlEd4PDU(Object objPdu)
        {
            return 0;
        }

        public virtual long SendXmlEd5PDU(Object objPdu)
        {
            return 0;
        }

        /// <summary>
        /// Hook for handing an accepted client and its source address to a derived receiver; the
        /// base version ignores both.
        /// </summary>
        public virtual void StartReceivePDU(myTcpClient tcpClient, string ipSrcIpAddress)
        {

        }

        public virtual long SendHTTPPDU(string device, Object objPdu, string user, string password)
        {
            return 0;
        }

        /// <summary>
        /// Default hook that returns 0 without sending anything.
        /// </summary>
        public  virtual long TranslateAndSendPDU(object objPdu)
        {
            return 0;
             
        }

    }


}
