/*
 * Bridges a socket connection and the generic event model: outgoing CGenericEvent objects are
 * stripped of bulky or sensitive contact data, optionally traced as XML, serialized and sent,
 * while incoming buffers are deserialized and handed to a subscriber delegate. The socket layer
 * drives the provider through its OnConnected, OnSent, OnReceived, OnException and OnDisconnected
 * overrides. These update the shared current connection, the connected flag and two wait events
 * that the send methods block on for up to 3 seconds each. On connect an optional token message
 * goes out and a 30-second polling timer starts; on disconnect the timer stops and client
 * connections reconnect after a growing delay.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using TWS_Interfaces;
using System.IO;
using System.Text;
using System.Threading;
using TWS_Constants;
using DorsaLix;
using Telvirex.TWS.Server.SocketsEx;
using TWS_Logger;
using TWS_Context;

namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// Socket service whose callbacks and send methods all work on one current connection at a
    /// time, held in m_connection. The two send methods serialize against each other by locking on
    /// the instance. The socket callbacks take no lock.
    /// </summary>
    public class CGenericEventProvider : BaseSocketService, IGenericEventProvider
    {
        #region Internal_Properties

        /// <summary>
        /// Multicast subscriber list. It receives the string "Connected" on each connection and
        /// CGenericEvent objects for both received and locally sent events, so a handler must cope
        /// with both object types.
        /// </summary>
        public OnEventDelegate FOnEventDelegate;
        /// <summary>
        /// Set by OnConnected and cleared by OnDisconnected. It is read by the polling callback and
        /// both send methods; while it is null, sends are skipped.
        /// </summary>
        public ISocketConnection m_connection = null;

        /// <summary>
        /// Prebuilt token message from GetOnConnectedResponse, sent as the first message on every
        /// new connection; null means nothing is sent on connect.
        /// </summary>
        private Byte[] m_onConnected;
        /// <summary>
        /// Payload sent on each polling tick; when null, no timer is created and every polling
        /// branch is skipped.
        /// </summary>
        private Byte[] m_polling;

        private CGenericEventSerializer m_genericEventSerializer;
        /// <summary>
        /// Exists only when m_polling is non-null, which is why each use of it is guarded by a
        /// check on m_polling rather than on the timer itself.
        /// </summary>
        private System.Threading.Timer m_pollingTimer = null;

        /// <summary>
        /// Adds the delimiter to the connect message when true; the parameterless constructor
        /// leaves it false.
        /// </summary>
        private Boolean m_isClient;

        /// <summary>
        /// Signaled by OnConnected; the send methods wait on it when no live connection exists yet.
        /// </summary>
        private AutoResetEvent _waitConnectedEvent;
        /// <summary>
        /// Created on first access. Being an AutoResetEvent, each Set releases one WaitOne; a Set
        /// with no waiter stays signaled until the next wait.
        /// </summary>
        AutoResetEvent waitConnectedEvent
        {
            get
            {
                if (_waitConnectedEvent == null)
                { _waitConnectedEvent = new AutoResetEvent(false); }
                return _waitConnectedEvent;
            }
        }
        /// <summary>
        /// Signaled by OnSent after any send completes, so a completion that arrives while nobody
        /// waits makes the next WaitOne return at once.
        /// </summary>
        private AutoResetEvent _waitSentEvent;
        AutoResetEvent waitSentEvent
        {
            get
            {
                if (_waitSentEvent == null)
                { _waitSentEvent = new AutoResetEvent(false); }
                return _waitSentEvent;
            }
        }

        /// <summary>
        /// Set in OnConnected and cleared in OnDisconnected, independently of whether m_connection
        /// is assigned.
        /// </summary>
        private Boolean _isConnected = false;

        public Boolean IsConnected
        {
            get { return _isConnected; }
        }


        /// <summary>
        /// Reconnection attempt count per ConnectionId. It is reset to 0 on connect, incremented on
        /// each client disconnect to grow the wait before reconnecting, and removed for non-client
        /// connections.
        /// </summary>
        Dictionary<long, int> _countReconnectionList;

        private bool _traceAllEvent = false;
        bool TraceAllEvent { get { return _traceAllEvent; } }
        private bool _traceCallEvent = false;
        bool TraceCallEvent { get { return _traceCallEvent; } }

        private bool _traceCallSupEvent = false;
        bool TraceCallSupEvent { get { return _traceCallSupEvent; } }

        private bool _traceCallQueueEvent = false;
        bool TraceCallQueueEvent { get { return _traceCallQueueEvent; } }

        /// <summary>
        /// Null until first read, so the parameter lookup runs at most once per instance and its
        /// value is then reused.
        /// </summary>
        private bool? _checkCallSupervisionResolver = null;

        bool CheckCallSupervisionResolver
        {
            get
            {
                if (_checkCallSupervisionResolver == null)
                {
                    _checkCallSupervisionResolver = CContext.Controllers.Parameters.GetValue<Boolean>("CheckCallSupervisionResolver");
                }
                return (Boolean)_checkCallSupervisionResolver;
            }
        }


        #endregion


        #region Constructor_Destructor

        /// <summary>
        /// Reads the trace flags with no error handling, so a failing parameter lookup propagates
        /// out. No token message and no polling are set up here.
        /// </summary>
        public CGenericEventProvider()
        {
            FOnEventDelegate = null;
            m_onConnected = null;
            m_polling = null;
            m_genericEventSerializer = new CGenericEventSerializer();

            _traceAllEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceAllEvent");
            _traceCallEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallEvent");
            _traceCallSupEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallSupEvent");
            _traceCallQueueEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallQueueEvent");

            _countReconnectionList = new Dictionary<long, int>();
        }

        /// <summary>
        /// Lets noTrace skip the parameter lookups entirely; in that case, or when a lookup throws,
        /// the trace flags keep their default of false. A supplied polling payload creates a timer
        /// that stays idle until OnConnected starts it.
        /// </summary>
        public CGenericEventProvider(
            string identityServiceToken = "",
            OnEventDelegate eventDelegate = null,
            Byte[] polling = null,
            Boolean isClient = false,
            Boolean noTrace = false
            )
        {
            m_genericEventSerializer = new CGenericEventSerializer();
            m_isClient = isClient;
            // Lookup failures are logged here, not rethrown; flags read before the failing one
            // keep their values.
            if (!noTrace)
            {
                try
                {
                    _traceAllEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceAllEvent");
                    _traceCallEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallEvent");
                    _traceCallSupEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallSupEvent");
                    _traceCallQueueEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallQueueEvent");
                }
                catch (Exception ex)
                {
                    TWS_Logger.CLogger.Error(ex);
                }
            }

            if (eventDelegate != null)
            {
                FOnEventDelegate += eventDelegate;
            }

            // A null, empty or whitespace-only token leaves m_onConnected null, so nothing is sent
            // on connect.
            if (!String.IsNullOrWhiteSpace(identityServiceToken))
            {
                m_onConnected = GetOnConnectedResponse(identityServiceToken);
            }
            if (polling != null)
            {
                m_polling = polling;
            }

            // A Timer built with only a callback starts disabled with itself as the callback
            // state; OnConnected later gives it a schedule through Change.
            if (m_polling != null)
            {
                TimerCallback pollingCallback = new TimerCallback(PollingTimerCallBack);
                m_pollingTimer = new System.Threading.Timer(pollingCallback);
            }
            _countReconnectionList = new Dictionary<long, int>();
        }

        /// <summary>
        /// Unlike the optional-parameter overload, polling is a flag here: true uses the payload
        /// from GetPolling. The trace flags are read with no try, so a lookup failure escapes the
        /// constructor.
        /// </summary>
        public CGenericEventProvider(string identityServiceToken, OnEventDelegate eventDelegate, Boolean doPolling, Boolean isClient = false)
        {
            m_genericEventSerializer = new CGenericEventSerializer();
            m_isClient = isClient;

            _traceAllEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceAllEvent");
            _traceCallEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallEvent");
            _traceCallSupEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallSupEvent");
            _traceCallQueueEvent = TWS_Context.CContext.Controllers.Parameters.GetValue<Boolean>("CGenericEventProvider-TraceCallQueueEvent");


            if (eventDelegate != null)
            {
                FOnEventDelegate += eventDelegate;
            }

            if (!String.IsNullOrWhiteSpace(identityServiceToken))
            {
                m_onConnected = GetOnConnectedResponse(identityServiceToken);
            }
            if (doPolling)
            {
                m_polling = GetPolling();
            }

            if (m_polling != null)
            {
                TimerCallback pollingCallback = new TimerCallback(PollingTimerCallBack);
                m_pollingTimer = new System.Threading.Timer(pollingCallback);
            }
            _countReconnectionList = new Dictionary<long, int>();
        }
        
        #endregion

        #region PollingManagement

        /// <summary>
        /// Runs on a thread-pool thread. OnDisconnected clears m_connection without locking, so the
        /// connection is read once.
        /// </summary>
        private void PollingTimerCallBack(object timer)
        {
            // Passing the local copy to the null check and the send keeps both on the same
            // connection object.
            ISocketConnection connection = m_connection;
            if ((m_polling != null) && (connection != null))
            {
                connection.BeginSend(m_polling);
            }
        }

        #endregion

        #region EventManagement

        /// <summary>
        /// Copy of the null check plus invoke used for connect notices and received events;
        /// sendGenericEvent calls the delegate directly.
        /// </summary>
        private void Event(Object eventMessage)
        {
            if (FOnEventDelegate != null)
            {
                FOnEventDelegate(eventMessage);
            }
        }

        /// <summary>
        /// The order matters. The connection is stored and the token message queued before the wait
        /// event is set, so a sender released by it finds m_connection ready. Receiving starts only
        /// after subscribers have seen "Connected".
        /// </summary>
        public override void OnConnected(ConnectionEventArgs e)
        {
            try
            {
                if (e != null && e.Connection != null)
                {
                    // Set before the null checks on the endpoints, so the flag turns true even if
                    // the logging below throws.
                    _isConnected = true;
                    if ((e.Connection.LocalEndPoint != null) && (e.Connection.RemoteEndPoint != null))
                    {
                        CLogger.Info("{0} - local={1}:{2} - rmt={3}:{4}", e.Connection.ConnectionId, e.Connection.LocalEndPoint.Address.ToString(), e.Connection.LocalEndPoint.Port.ToString(), e.Connection.RemoteEndPoint.Address.ToString(), e.Connection.RemoteEndPoint.Port.ToString());
                    }
                    else
                    {
                        CLogger.Info("{0}", e.Connection.ConnectionId);
                    }
                    m_connection = e.Connection;
                    if (m_onConnected != null)
                    {
                        e.Connection.BeginSend(m_onConnected);
                    }
                    if (m_polling != null)
                    {
                        // The first poll fires 30 s after connecting and then every 30 s; each
                        // reconnect restarts this schedule.
                        m_pollingTimer.Change(30000, 30000);
                    }
                    waitConnectedEvent.Set();

                    Event("Connected");

                    e.Connection.BeginReceive();

                    // A successful connection resets the backoff counter, so the next disconnect
                    // reconnects with no wait.
                    if (_countReconnectionList.ContainsKey(e.Connection.ConnectionId))
                    {
                        _countReconnectionList[e.Connection.ConnectionId] = 0;
                    }
                    else
                    {
                        _countReconnectionList.Add(e.Connection.ConnectionId, 0);
                    }
                }
                else
                {
                    CLogger.Info("connection null");
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        /// <summary>
        /// Each completed send releases one waiter in sendData or sendGenericEvent.
        /// </summary>
        public override void OnSent(MessageEventArgs e)
        {
            waitSentEvent.Set();
        }

        /// <summary>
        /// genericEvent is declared outside the try so the catch can tell a failed deserialization
        /// (still null) from an exception thrown later by a subscriber.
        /// </summary>
        public override void OnReceived(MessageEventArgs e)
        {
            CGenericEvent genericEvent = null;
            try
            {
                // Null or empty buffers, and buffers whose bytes equal either audit constant
                // element by element, are never deserialized. The polling payload from GetPolling
                // is one of these, so a peer echoing it produces no event.
                if ((e.Buffer != null) && (e.Buffer.Length > 0)
                    && !((IStructuralEquatable)e.Buffer).Equals(TWS_Constants.CDelimiter.AUDITBUFFER, StructuralComparisons.StructuralEqualityComparer)
                    && !((IStructuralEquatable)e.Buffer).Equals(TWS_Constants.CDelimiter.AUDITANDDELIMITERBUFFER, StructuralComparisons.StructuralEqualityComparer))
                {
                    // BodyName of UTF8 is the name "utf-8", passed as the text encoding label to
                    // the deserializer.
                    genericEvent = m_genericEventSerializer.deserializeByteToGenericEvent(e.Buffer, System.Text.Encoding.UTF8.BodyName);
                    // A null result from the deserializer is dropped silently; only real events
                    // reach subscribers.
                    if (genericEvent != null)
                    {
                        Event(genericEvent);
                    }
                }
                // Re-armed after every message, including ignored and empty ones, and by the catch
                // below when deserialization or the delegate throws.
                e.Connection.BeginReceive();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
                e.Connection.BeginReceive();
                // When the event was never built, the raw buffer is logged as text to show what
                // arrived; exceptions raised by a subscriber skip this dump.
                if (genericEvent == null)
                {
                    string strReceived = TWS_Constants.CDelimiter.GetString(e.Buffer);

                    if (strReceived != null)
                    {
                        CLogger.Info("real event received: {0}", strReceived);
                    }
                    else
                    {
                        CLogger.Info("nothing good received");
                    }
                }
            }
        }

        /// <summary>
        /// Logs the exception message, then drops the connection. The two framing errors named in
        /// the check are the exception: they leave the connection open.
        /// </summary>
        public override void OnException(ExceptionEventArgs e)
        {
            try
            {
                if ((e != null) && (e.Exception != null))
                {
                    CLogger.Info("{0}", e.Exception.Message);
                }

                // The null checks on e and its connection keep a bare exception notice from
                // causing a second exception inside the handler.
                if ((e != null) && (e.Connection != null) && !(e.Exception is MessageLengthException) && !(e.Exception is BadDelimiterException))
                {
                    e.Connection.BeginDisconnect();
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

        }

        /// <summary>
        /// Stops polling and clears the current connection. A client connection then reconnects
        /// after a delay that grows with each consecutive failure, while any other kind of
        /// connection just loses its counter.
        /// </summary>
        public override void OnDisconnected(ConnectionEventArgs e)
        {
            try
            {
                // Cleared before anything else, so IsConnected reads false even if the logging
                // below throws.
                _isConnected = false;
                if ((e != null) && (e.Connection != null))
                {
                    // Host and LocalEndPoint may be null (a connection that never connected).
                    CLogger.Info("socketId={0} ip={1}:{2} - disconnected? " + e.Connection.CompletelyDisconnected.ToString(),
                        e.Connection.Host?.SocketId.ToString(),
                            e.Connection.LocalEndPoint?.Address.ToString(),
                                e.Connection.LocalEndPoint?.Port.ToString());
                }
                if (m_polling != null)
                {
                    // Infinite due time and period pause the timer without disposing it, so the
                    // next OnConnected can restart it.
                    m_pollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                if ((e != null) && (e.Connection != null))
                {
                    m_connection = null;
                    // A non-null result marks a connection this side opened as a client, which is
                    // the only kind that is reconnected.
                    IClientSocketConnection lConnection = e.Connection.AsClientConnection();

                    if (lConnection != null)
                    {


                        // A connection with no counter entry, one that never reached OnConnected,
                        // reconnects immediately without waiting.
                        if (_countReconnectionList.ContainsKey(e.Connection.ConnectionId))
                        {
                            int nbreco = _countReconnectionList[e.Connection.ConnectionId];
                            // Quadratic backoff on the calling thread: counter 0 waits 0 ms, 1
                            // waits 5000 ms, 2 waits 20000 ms, 3 waits 45000 ms. The counter is
                            // bumped only after the wait.
                            System.Threading.Thread.Sleep(nbreco * nbreco * 5000);
                            _countReconnectionList[e.Connection.ConnectionId] = nbreco + 1;
                            CLogger.Info("Reconnect connId={0} ip={1}:{2} - waited {3}ms before beginReconnect now",
                                e.Connection.ConnectionId,
                                e.Connection.LocalEndPoint?.Address.ToString(),
                                e.Connection.LocalEndPoint?.Port.ToString(),
                                nbreco * nbreco * 5000);
                        }
                        lConnection.BeginReconnect();
                    }
                    else
                    {
                        if (_countReconnectionList.ContainsKey(e.Connection.ConnectionId))
                        {
                            _countReconnectionList.Remove(e.Connection.ConnectionId);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

        }
        #endregion

        #region Send

        /// <summary>
        /// Sends raw bytes under the instance lock. With waitEventsSync it first waits up to 3 s
        /// for a connection and afterwards up to 3 s for a send completion, so one call can block
        /// for about 6 s.
        /// </summary>
        public void sendData(byte[] bytes, Boolean waitEventsSync = true)
        {
            lock (this)
            {
                if (waitEventsSync)
                {
                    
                    // A connection that still exists but is completely disconnected counts as
                    // absent, so the caller waits for OnConnected to supply a fresh one.
                    if ((m_connection == null) || m_connection.CompletelyDisconnected)
                    {
                        CLogger.Info("Wait connected state");
                        // The result of WaitOne is not checked: after 3 s the method goes on, and
                        // the null check below then skips the send.
                        waitConnectedEvent.WaitOne(3000);
                        CLogger.Info("Connected set");
                    }
                }

                // Null bytes or a missing connection skip the send, but the sent wait below still
                // runs and then times out after 3 s unless a stale signal is pending.
                if ((m_connection != null) && (bytes != null))
                {
                    m_connection.BeginSend(bytes);
                }
                if (waitEventsSync)
                {
                    if (m_connection != null)
                    {
                        CLogger.Info("Wait sent state from connId={0} ip={1}:{2}", 
                            m_connection.ConnectionId,
                            m_connection.LocalEndPoint.Address.ToString(),
                            m_connection.LocalEndPoint.Port.ToString());
                    }
                    waitSentEvent.WaitOne(3000);
                    CLogger.Info("Sent set");
                }

            }
        }

        /// <summary>
        /// Clear Unnecessary data from contact object an clears Lists which are empty
        /// </summary>
        /// <param name="contact">generic User or Event</param>
        /// <returns></returns>
        private CGenericUser CleanContactCollections(CGenericUser contact)
        {
            // Works on the given object in place and returns the same reference, so callers that
            // reassign the result see no new object. A null contact returns null.
            Boolean directoryInfosEmpty = true;
            CGenericUser user = contact;
            if (user != null)
            {
                if (user.Addresses != null)
                {
                    if (user.Addresses.Count == 0)
                    {
                        user.Addresses = null;
                    }
                }

                if (user.Customs != null)
                {
                    if (user.Customs.Count == 0)
                    {
                        user.Customs = null;
                    }
                }

                if (user.Devices != null)
                {
                    if (user.Devices.Count == 0)
                    {
                        user.Devices = null;
                    }
                    else
                    {
                        // Null device entries are skipped. The rest lose credentials, addresses
                        // and configuration; each check only avoids rewriting a field that already
                        // holds its empty value.
                        foreach (CDevice device in user.Devices)
                        {
                            if (device == null)
                                continue;

                            if (device.AdminPassword != null)
                                device.AdminPassword = null;

                            if (device.AdminUsername != null)
                                device.AdminUsername = null;

                            if (device.AutoStart == true)
                                device.AutoStart = false;

                            if (device.Cco > 0)
                                device.Cco = 0;

                            if (device.DomainGuid != null)
                                device.DomainGuid = null;

                            if (device.Ip != null)
                                device.Ip = null;

                            if (device.IsOneNumber == true)
                                device.IsOneNumber = false;

                            if (device.MediaProtocole != 0)
                                device.MediaProtocole = 0;

                            if (device.Parent != 0)
                                device.Parent = 0;

                            if (device.Pass != null)
                                device.Pass = null;

                            if (device.PbxDomain != null)
                                device.PbxDomain = null;

                            if (device.PbxLinkGuid != null)
                                device.PbxLinkGuid = null;

                            if (device.Protocole != EProtocol.NONE)
                                device.Protocole = EProtocol.NONE;

                            if (device.SipConfiguration != null)
                                device.SipConfiguration = null;

                            if (device.Type != EServiceDeviceType.EST_NONE)
                                device.Type = EServiceDeviceType.EST_NONE;
                        }
                    }

                }

                // DirectoryInfos is dropped only when every string is empty, Priority is 0 and all
                // three lists are null or emptied. For example, an object with empty strings,
                // Priority 0 and an empty InternalKeys list ends up null, while the same object
                // with Priority 3 keeps its instance with the empty lists nulled.
                if (user.DirectoryInfos != null)
                {
                    directoryInfosEmpty = directoryInfosEmpty && String.IsNullOrEmpty(user.DirectoryInfos.DirectoryGuid);
                    directoryInfosEmpty = directoryInfosEmpty && String.IsNullOrEmpty(user.DirectoryInfos.ExternalKey);
                    directoryInfosEmpty = directoryInfosEmpty && String.IsNullOrEmpty(user.DirectoryInfos.OwnerGuid);


                    directoryInfosEmpty = directoryInfosEmpty && (user.DirectoryInfos.Priority == 0);

                    if (user.DirectoryInfos.InternalKeys != null)
                    {
                        if (user.DirectoryInfos.InternalKeys.Count == 0)
                        {
                            // Emptied lists are nulled first so the following emptiness test can
                            // check for null alone.
                            user.DirectoryInfos.InternalKeys = null;
                        }
                    }
                    directoryInfosEmpty = directoryInfosEmpty && (user.DirectoryInfos.InternalKeys == null);

                    if (user.DirectoryInfos.Reverses != null)
                    {
                        if (user.DirectoryInfos.Reverses.Count == 0)
                        {
                            user.DirectoryInfos.Reverses = null;
                        }
                    }
                    directoryInfosEmpty = directoryInfosEmpty && (user.DirectoryInfos.Reverses == null);

                    if (user.DirectoryInfos.Searches != null)
                    {
                        if (user.DirectoryInfos.Searches.Count == 0)
                        {
                            user.DirectoryInfos.Searches = null;
                        }
                    }
                    directoryInfosEmpty = directoryInfosEmpty && (user.DirectoryInfos.Searches == null);

                    if (directoryInfosEmpty)
                    {
                        user.DirectoryInfos = null;
                    }
                }

                if (user.Emails != null)
                {
                    if (user.Emails.Count == 0)
                    {
                        user.Emails = null;
                    }
                }

                if (user.ExternalUserInfos != null)
                {
                    if (user.ExternalUserInfos.Count == 0)
                    {
                        user.ExternalUserInfos = null;
                    }
                }

                if (user.MergedInfos != null)
                {

                    // IsDeleted set to true, or a non-zero Priority, keeps MergedInfos even when
                    // all its lists are empty.
                    Boolean mergedInfosEmpty = true;

                    mergedInfosEmpty = mergedInfosEmpty && !user.MergedInfos.IsDeleted;
                    mergedInfosEmpty = mergedInfosEmpty && (user.MergedInfos.Priority == 0);

                    if (user.MergedInfos.ContactsGuids != null)
                    {
                        if (user.MergedInfos.ContactsGuids.Count == 0)
                        {
                            user.MergedInfos.ContactsGuids = null;
                        }
                    }
                    mergedInfosEmpty = mergedInfosEmpty && (user.MergedInfos.ContactsGuids == null);

                    if (user.MergedInfos.DirectoriesGuids != null)
                    {
                        if (user.MergedInfos.DirectoriesGuids.Count == 0)
                        {
                            user.MergedInfos.DirectoriesGuids = null;
                        }
                    }
                    mergedInfosEmpty = mergedInfosEmpty && (user.MergedInfos.DirectoriesGuids == null);

                    if (user.MergedInfos.DirectoriesNames != null)
                    {
                        if (user.MergedInfos.DirectoriesNames.Count == 0)
                        {
                            user.MergedInfos.DirectoriesNames = null;
                        }
                    }
                    mergedInfosEmpty = mergedInfosEmpty && (user.MergedInfos.DirectoriesNames == null);

                    if (user.MergedInfos.InternalKeys != null)
                    {
                        if (user.MergedInfos.InternalKeys.Count == 0)
                        {
                            user.MergedInfos.InternalKeys = null;
                        }
                    }
                    mergedInfosEmpty = mergedInfosEmpty && (user.MergedInfos.InternalKeys == null);

                    if (mergedInfosEmpty)
                    {
                        user.MergedInfos = null;
                    }
                }

                if (user.PersonalInfos != null)
                {
                    // PersonalInfos is dropped only when both strings are empty and its list is
                    // null or emptied.
                    Boolean personalInfosEmpty = true;
                    personalInfosEmpty = personalInfosEmpty && String.IsNullOrEmpty(user.PersonalInfos.DefaultPhone);
                    personalInfosEmpty = personalInfosEmpty && String.IsNullOrEmpty(user.PersonalInfos.DisplayName);

                    if (user.PersonalInfos.ContactsListsGuids != null)
                    {
                        if (user.PersonalInfos.ContactsListsGuids.Count == 0)
                        {
                            user.PersonalInfos.ContactsListsGuids = null;
                        }
                    }
                    personalInfosEmpty = personalInfosEmpty && (user.PersonalInfos.ContactsListsGuids == null);

                    if (personalInfosEmpty)
                    {
                        user.PersonalInfos = null;
                    }
                }

                if (user.Phones != null)
                {
                    if (user.Phones.Count == 0)
                    {
                        user.Phones = null;
                    }
                }

                if (user.Presences != null)
                {
                    if (user.Presences.Count == 0)
                    {
                        user.Presences = null;
                    }
                    else
                    {
                        //Cleaning property wich is not usefull
                        foreach (CPresenceInfo pi in user.Presences)
                        {
                            // Presence entries are dereferenced without a null check, so each
                            // entry in a non-empty list is expected to be an object.
                            pi.LastStatusBusy = null;
                            pi.LastSummary = null;
                            pi.LastUserPresenceGuid = null;
                        }
                    }
                }

                if (user.Urls != null)
                {
                    if (user.Urls.Count == 0)
                    {
                        user.Urls = null;
                    }
                }


                if (user.UserInfos != null)
                {
                    //Cleaning property wich is not usefull
                    user.UserInfos.ActiveProfileGuid = null;
                    // These fields are nulled whenever UserInfos exists; the object itself is
                    // always kept.
                    user.UserInfos.CloudInfo = null;
                    user.UserInfos.Culture = null;
                    user.UserInfos.Ip = null;
                    user.UserInfos.Password = null;
                    user.UserInfos.VoiceMailPassword = null;
                }
            }

            return user;

        }


        /// <summary>
        /// Clear Unnecessary data from contacts of a generic event
        /// </summary>
        /// <param name="genericEvent">generic event</param>
        /// <returns></returns>
        private CGenericEvent CleanCGenericEventCollections(CGenericEvent genericEvent)
        {
            // Cleans in place. An exception partway through is logged and the partly cleaned event
            // is still returned, so sending goes on.
            CGenericEvent gEvent = genericEvent;

            try
            {

                if (gEvent != null)
                {
                    // Only call, queue and supervision content is cleaned; an event carrying only
                    // other payloads skips to the agent group check below.
                    if ((gEvent.genericCallEvent != null && gEvent.genericCallEvent.Length > 0)
                        || (gEvent.genericCallQueueEvent != null && gEvent.genericCallQueueEvent.Length > 0)
                        || (gEvent.genericCallSupervisionEvent != null))
                    {
                        if ((gEvent.genericCallEvent != null) && (gEvent.genericCallEvent.Length > 0))
                        {

                            foreach (CGenericCCo gcco in gEvent.genericCallEvent)
                            {
                                if (gcco != null)
                                {
                                    if (gcco.m_Connections != null && gcco.m_Connections.Length > 0)
                                    {
                                        // Empty connection slots are skipped.
                                        foreach (CGenericConnection gconn in gcco.m_Connections)
                                        {
                                            if (gconn == null)
                                                continue;
                                            // Each contact slot is replaced with the cleaned
                                            // object; null contacts stay null.
                                            gconn.genericCalledUser = CleanContactCollections(gconn.genericCalledUser);
                                            gconn.genericForwardedUser = CleanContactCollections(gconn.genericForwardedUser);
                                            gconn.genericLastRedirectedUser = CleanContactCollections(gconn.genericLastRedirectedUser);

                                            if (gconn.m_Users != null && gconn.m_Users.Length > 0)
                                            {
                                                // Null entries are allowed; CleanContactCollections
                                                // returns null for them.
                                                for (int i = 0; i < gconn.m_Users.Length; i++)
                                                {
                                                    gconn.m_Users[i] = CleanContactCollections(gconn.m_Users[i]);
                                                }
                                            }
                                            else
                                            {
                                                // An empty user array is turned into null, like
                                                // every other emptied collection in this cleaning.
                                                gconn.m_Users = null;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // An empty connections array is nulled, the same as an
                                        // absent one.
                                        gcco.m_Connections = null;
                                    }
                                }
                            }
                        }

                        if ((gEvent.genericCallQueueEvent != null) && (gEvent.genericCallQueueEvent.Length > 0))
                        {
                            foreach (CGenericQueuedCCo gcco in gEvent.genericCallQueueEvent)
                            {
                                if ((gcco != null) && (gcco.m_QueueConnections != null))
                                {
                                    gcco.m_QueueConnections.genericForwardedUser = CleanContactCollections(gcco.m_QueueConnections.genericForwardedUser);
                                    gcco.m_QueueConnections.genericLastRedirectedUser = CleanContactCollections(gcco.m_QueueConnections.genericLastRedirectedUser);
                                    // In queue connections m_Users is a single contact, not an
                                    // array.
                                    gcco.m_QueueConnections.m_Users = CleanContactCollections(gcco.m_QueueConnections.m_Users);
                                    

                                    // Reference comparison: when both slots hold the same contact
                                    // object, the second slot is cleared. Two null slots stay
                                    // null.
                                    if (gcco.m_QueueConnections.genericForwardedUser == gcco.m_QueueConnections.genericLastRedirectedUser)
                                    {
                                        gcco.m_QueueConnections.genericLastRedirectedUser = null;
                                    }
                                }
                            }
                        }

                        if (gEvent.genericCallSupervisionEvent != null)
                        {

                            // Supervision users are kept and cleaned only when the
                            // CheckCallSupervisionResolver parameter is true and the array has
                            // entries; otherwise m_Users is dropped entirely.
                            if (CheckCallSupervisionResolver && (gEvent.genericCallSupervisionEvent.m_Users != null && gEvent.genericCallSupervisionEvent.m_Users.Length > 0))
                            {
                                for (int i = 0; i < gEvent.genericCallSupervisionEvent.m_Users.Length; i++)
                                {
                                    gEvent.genericCallSupervisionEvent.m_Users[i] = CleanContactCollections(gEvent.genericCallSupervisionEvent.m_Users[i]);
                                }
                            }
                            else
                            {
                                gEvent.genericCallSupervisionEvent.m_Users = null;
                            }
                        }
                    }
                }

                // An agent group holding a single NUL character is turned into an empty string;
                // this runs whatever the other payloads are.
                if (gEvent != null && gEvent.genericAgentEvent != null && gEvent.genericAgentEvent.AgentGroup == "\0")
                {
                    gEvent.genericAgentEvent.AgentGroup = "";
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            return gEvent;

        }

        /// <summary>
        /// Cleans, filters, traces and sends one event under the instance lock, then passes the
        /// event to local subscribers. Waiting is off by default here, unlike sendData.
        /// </summary>
        public void sendGenericEvent(CGenericEvent genericEvent, Boolean waitEventsSync = false)
        {
            if (genericEvent != null)
            {
                // Starts true so events without call supervision content are always sent when a
                // connection exists.
                Boolean canISend = true;
                lock (this)
                {
                    if (waitEventsSync)
                    {
                        if ((m_connection == null) || m_connection.CompletelyDisconnected)
                        {
                            CLogger.Info("Wait connected state");
                            waitConnectedEvent.WaitOne(3000);
                            CLogger.Info("Connected set");
                        }
                    }

                    // Without a connection the event is neither cleaned nor serialized, yet the
                    // subscriber call below still receives it uncleaned.
                    if (m_connection != null)
                    {
                        Byte[] bytes = null;
                        DateTime tsGE = DateTime.Now;
                        // Cleaning changes the caller's object in place, so the event passed to
                        // subscribers and any later use by the caller see the stripped version.
                        genericEvent = CleanCGenericEventCollections(genericEvent);
                        // Timing of the cleaning step is logged only when at least one trace flag
                        // is on.
                        if (TraceAllEvent || TraceCallEvent || TraceCallQueueEvent || TraceCallSupEvent)
                        {
                            CLogger.Info(String.Format("CleanCGenericEventCollections took {0} ms", ((DateTime.Now - tsGE).TotalMilliseconds)));
                        }

                        if (genericEvent.genericCallSupervisionEvent != null)
                        {
                            // The recipient is identified by userGuid, or by objectGuid when
                            // userGuid is null or empty.
                            String destUserGuid = String.IsNullOrEmpty(genericEvent.userGuid) ? genericEvent.objectGuid : genericEvent.userGuid;
                            // A false answer leaves bytes null, so the event is traced but not
                            // sent, and the send wait below is skipped.
                            canISend = genericEvent.genericCallSupervisionEvent.CanISendCallSupervisionEventTo(destUserGuid, TraceCallSupEvent);
                        }
                        if (canISend)
                        {
                            bytes = m_genericEventSerializer.serializeGenericEventFromObject(genericEvent);
                        }

                        // Trace output is the cleaned event, including events just refused for
                        // sending. TraceAllEvent logs it once; otherwise each matching per-type
                        // flag logs the whole event again.
                        if (TraceAllEvent)
                        {
                            CLogger.Info("-----------------------------------------------An Event -----------------------------");
                            String xml = m_genericEventSerializer.serializeGenericEventToXmlFromObject(genericEvent);
                            CLogger.Info("{0}", xml);
                            CLogger.Info("-----------------------------------------------An Event -----------------------------");
                        }
                        else
                        {
                            if ((genericEvent.genericCallEvent != null) && TraceCallEvent)
                            {
                                CLogger.Info("-----------------------------------------------genericCallEvent -----------------------------");
                                String xml = m_genericEventSerializer.serializeGenericEventToXmlFromObject(genericEvent);
                                CLogger.Info("{0}", xml);
                                CLogger.Info("-----------------------------------------------genericCallEvent -----------------------------");
                            }

                            if ((genericEvent.genericCallQueueEvent != null) && TraceCallQueueEvent)
                            {
                                CLogger.Info("-----------------------------------------------genericCallQueueEvent -----------------------------");
                                String xml = m_genericEventSerializer.serializeGenericEventToXmlFromObject(genericEvent);
                                CLogger.Info("{0}", xml);
                                CLogger.Info("-----------------------------------------------genericCallQueueEvent -----------------------------");
                            }

                            if ((genericEvent.genericCallSupervisionEvent != null) && TraceCallSupEvent)
                            {
                                CLogger.Info("-----------------------------------------------genericCallSupervisionEvent -----------------------------");
                                String xml = m_genericEventSerializer.serializeGenericEventToXmlFromObject(genericEvent);
                                CLogger.Info("{0}", xml);
                                CLogger.Info("-----------------------------------------------genericCallSupervisionEvent -----------------------------");
                            }


                            // Agent events are logged with no flag check whenever TraceAllEvent is
                            // off.
                            if ((genericEvent.genericAgentEvent != null))
                            {
                                CLogger.Info("-----------------------------------------------genericAgentEvent -----------------------------");
                                String xml = m_genericEventSerializer.serializeGenericEventToXmlFromObject(genericEvent);
                                CLogger.Info("{0}", xml);
                                CLogger.Info("-----------------------------------------------genericAgentEvent -----------------------------");
                            }

                        }
                        if (bytes != null)
                        {
                            m_connection.BeginSend(bytes);
                        }

                    }
                    // Subscribers are called inside the lock and before the send wait, whether or
                    // not the event was sent.
                    if (FOnEventDelegate != null)
                    {
                        FOnEventDelegate(genericEvent);
                    }
                    // With a refused supervision event nothing was sent, so there is no completion
                    // to wait for; with no connection the wait still runs and times out.
                    if (waitEventsSync && canISend)
                    {
                        if (m_connection != null)
                        {
                            CLogger.Info("Wait sent state from connId={0} ip={1}:{2}",
                                m_connection.ConnectionId,
                                m_connection.LocalEndPoint.Address.ToString(),
                                m_connection.LocalEndPoint.Port.ToString());
                        }
                        waitSentEvent.WaitOne(3000);
                        CLogger.Info("Sent set");
                    }



                }
            }
        }


        /// <summary>
        /// Builds the token registration message as UTF-8 bytes. Token "abc" gives the XML wrapper
        /// with "abc" between the tokenGuid tags, followed by the delimiter only for a client
        /// provider.
        /// </summary>
        public Byte[] GetOnConnectedResponse(String identityServiceToken)
        {

            MemoryStream stream = new MemoryStream();
            byte[] result;

            string str = "<TWS_WaitForGenericEvent><tokenGuid>[tokenGuid]</tokenGuid></TWS_WaitForGenericEvent>";
            // Every placeholder occurrence is replaced; the template contains one.
            str = str.Replace("[tokenGuid]", identityServiceToken);
            if (m_isClient)
            {
                str = str + TWS_Constants.CDelimiter.DELIMITER;
            }
            int length = System.Text.Encoding.UTF8.GetBytes(str).Length;
            stream.Write(System.Text.Encoding.UTF8.GetBytes(str), 0, length);

            // The stream buffer can be larger than the written data, so only stream.Position bytes
            // are copied. The result equals the UTF-8 encoding of str.
            result = new byte[stream.Position];
            Array.Copy(stream.GetBuffer(), result, stream.Position);

            return result;
        }

        /// <summary>
        /// The polling payload is the audit buffer itself, which OnReceived ignores when it comes
        /// back.
        /// </summary>
        public Byte[] GetPolling()
        {
            return CDelimiter.AUDITBUFFER;
        }

        #endregion
    }
}
