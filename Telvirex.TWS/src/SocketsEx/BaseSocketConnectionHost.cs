/*
 * Holds what a server or client socket shares with its connections: the service that receives
 * events, the delimiter and size limit applied by CutMessages, and the list of open connections.
 * Connections register through AddConnection when attached and leave through RemoveConnection when
 * disconnected. The host hands each event to the service on a thread-pool thread and discards any
 * exception a handler throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Telvirex.TWS.Server.SocketsEx
{
    /// <summary>
    /// Common part of SocketServer and SocketClient: the service that gets the events, the
    /// delimiter that frames the messages (CDelimiter's by default) and the open connections.
    /// </summary>
    public abstract class BaseSocketConnectionHost
    {
        #region Fields

        /// <summary>
        /// Static, so ids are counted across every host in the process; Interlocked.Increment gives
        /// concurrent callers distinct values, starting at 1, and connection ids come from the
        /// second counter.
        /// </summary>
        private static long s_lastSocketId = 0;
        private static long s_lastConnectionId = 0;

        private readonly List<BaseSocketConnection> m_connections = new List<BaseSocketConnection>();

        #endregion

        #region Properties

        /// <summary>Id of this host, traced with its connections.</summary>
        public long SocketId { get; private set; }

        public BaseSocketService SocketService { get; private set; }

        public byte[] Delimiter { get; private set; }

        /// <summary>Largest message accepted before its delimiter, in bytes.</summary>
        public int MessageMaxSize { get; private set; }

        public bool Active { get; protected set; }

        #endregion

        #region Constructor

        protected BaseSocketConnectionHost(BaseSocketService socketService, byte[] delimiter, int messageMaxSize)
        {
            // Framing cannot work without a delimiter, so a null or empty one is rejected before
            // any id is taken.
            if ((delimiter == null) || (delimiter.Length == 0))
            {
                throw new BadDelimiterException("A delimiter is needed to frame the messages");
            }
            SocketId = Interlocked.Increment(ref s_lastSocketId);
            SocketService = socketService;
            Delimiter = delimiter;
            // A value of 0 or less disables the size check in CutMessages.
            MessageMaxSize = messageMaxSize;
        }

        #endregion

        #region Connections

        internal long NextConnectionId()
        {
            return Interlocked.Increment(ref s_lastConnectionId);
        }

        internal void AddConnection(BaseSocketConnection connection)
        {
            lock (m_connections)
            {
                // Duplicate adds are ignored, so an Attach repeated on the same connection lists
                // it only once.
                if (!m_connections.Contains(connection))
                {
                    m_connections.Add(connection);
                }
            }
        }

        internal void RemoveConnection(BaseSocketConnection connection)
        {
            lock (m_connections)
            {
                m_connections.Remove(connection);
            }
        }

        /// <summary>The connections open now.</summary>
        public ISocketConnection[] GetConnections()
        {
            lock (m_connections)
            {
                // Returns a copy, so callers can iterate it while connections are added or
                // removed.
                return m_connections.ToArray();
            }
        }

        protected void CloseConnections()
        {
            // Iterates a snapshot because each Disconnect removes its connection from
            // m_connections, which would break enumeration of the live list; each connection fires
            // OnDisconnected if it was open.
            foreach (BaseSocketConnection connection in GetConnections())
            {
                connection.Disconnect(true);
            }
        }

        #endregion

        #region Service events (each one on a pool thread, a failing handler never stops the host)

        internal void FireOnConnected(ISocketConnection connection)
        {
            Fire(() => SocketService.OnConnected(new ConnectionEventArgs(connection)));
        }

        internal void FireOnSent(ISocketConnection connection, byte[] buffer)
        {
            Fire(() => SocketService.OnSent(new MessageEventArgs(connection, buffer)));
        }

        internal void FireOnReceived(ISocketConnection connection, byte[] buffer)
        {
            Fire(() => SocketService.OnReceived(new MessageEventArgs(connection, buffer)));
        }

        internal void FireOnException(ISocketConnection connection, Exception exception)
        {
            Fire(() => SocketService.OnException(new ExceptionEventArgs(connection, exception)));
        }

        internal void FireOnDisconnected(ISocketConnection connection)
        {
            Fire(() => SocketService.OnDisconnected(new ConnectionEventArgs(connection)));
        }

        /// <summary>
        /// Each event is queued separately, so handlers may run concurrently and out of the order
        /// in which they were fired; with no service set, events are dropped.
        /// </summary>
        private void Fire(Action handler)
        {
            if (SocketService != null)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        handler();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        #endregion

        public abstract void Start();

        public abstract void Stop();
    }
}
