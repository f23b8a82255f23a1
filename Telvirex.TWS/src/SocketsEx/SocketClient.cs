/*
 * Keeps one connection per registered remote end point and opens each one on a thread-pool thread,
 * so Start and BeginReconnect return at once. Start sets Active and queues a connect with no delay
 * for every connector. Each attempt checks Active before connecting and again after, so a Stop
 * that lands during the wait ends the attempt with the socket closed. A failed or timed-out
 * attempt is reported as OnException followed by OnDisconnected, and reconnecting is left to the
 * service. A connected socket is handed to the base connection with Attach.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TWS_Constants;

namespace Telvirex.TWS.Server.SocketsEx
{
    /// <summary>
    /// Client host: opens one connection per connector to a remote end point. A connection that
    /// fails or drops is reported to the service with OnDisconnected; the service decides whether
    /// to call BeginReconnect, which connects again after ReconnectDelay.
    /// Messages are framed with CDelimiter's delimiter unless another one is given.
    /// </summary>
    public class SocketClient : BaseSocketConnectionHost
    {
        #region Fields

        /// <summary>
        /// Locked in AddConnector and Start. AddConnector only records the connection, so a
        /// connector added after Start stays unconnected until BeginReconnect is called or Start
        /// runs again.
        /// </summary>
        private readonly List<ClientSocketConnection> m_connectors = new List<ClientSocketConnection>();

        #endregion

        #region Properties

        /// <summary>Wait before a reconnect, in milliseconds.</summary>
        public int ReconnectDelay { get; private set; }

        /// <summary>Wait for a connect to succeed, in milliseconds.</summary>
        public int ConnectTimeout { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Frames with CDelimiter.STATICDELIMITER. Both delays default to 5000 ms and the message
        /// limit to 1048576 bytes.
        /// </summary>
        public SocketClient(BaseSocketService socketService, int reconnectDelay = 5000, int connectTimeout = 5000, int messageMaxSize = 1024 * 1024)
            : this(socketService, CDelimiter.STATICDELIMITER, reconnectDelay, connectTimeout, messageMaxSize)
        {
        }

        public SocketClient(BaseSocketService socketService, byte[] delimiter, int reconnectDelay = 5000, int connectTimeout = 5000, int messageMaxSize = 1024 * 1024)
            : base(socketService, delimiter, messageMaxSize)
        {
            ReconnectDelay = reconnectDelay;
            ConnectTimeout = connectTimeout;
        }

        #endregion

        #region Connectors

        /// <summary>
        /// The same end point added twice gives two separate connections, each with its own id.
        /// </summary>
        public IClientSocketConnection AddConnector(IPEndPoint remoteEndPoint)
        {
            ClientSocketConnection connection = new ClientSocketConnection(this, remoteEndPoint);
            lock (m_connectors)
            {
                m_connectors.Add(connection);
            }
            return connection;
        }

        /// <summary>
        /// Active is set before any work item is queued, so the first Active check in BeginConnect
        /// sees true.
        /// </summary>
        public override void Start()
        {
            Active = true;
            lock (m_connectors)
            {
                foreach (ClientSocketConnection connection in m_connectors)
                {
                    connection.BeginConnect(0);
                }
            }
        }

        /// <summary>
        /// Clearing Active first makes connect attempts that are still sleeping or waiting give up
        /// at their Active checks instead of attaching after the close.
        /// </summary>
        public override void Stop()
        {
            Active = false;
            CloseConnections();
        }

        #endregion

        #region ClientSocketConnection

        private class ClientSocketConnection : BaseSocketConnection, IClientSocketConnection
        {
            private readonly SocketClient m_client;
            /// <summary>
            /// Kept so that every reconnect dials the end point given at construction.
            /// </summary>
            private readonly IPEndPoint m_target;

            public ClientSocketConnection(SocketClient client, IPEndPoint remoteEndPoint)
                : base(client, remoteEndPoint)
            {
                m_client = client;
                m_target = remoteEndPoint;
            }

            public override IClientSocketConnection AsClientConnection()
            {
                return this;
            }

            public void BeginReconnect()
            {
                // With ReconnectDelay 1000, as Program uses, the new attempt starts about one
                // second after this call.
                BeginConnect(m_client.ReconnectDelay);
            }

            /// <summary>
            /// The sleep runs on a pool thread, so a long delay holds that thread but never the
            /// caller. A delay of 0 or less skips the sleep.
            /// </summary>
            internal void BeginConnect(int delay)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    if (delay > 0)
                    {
                        Thread.Sleep(delay);
                    }
                    if (!m_client.Active)
                    {
                        return;
                    }
                    // A new socket is made for each attempt, because the one from a failed attempt
                    // has been closed.
                    Socket socket = new Socket(m_target.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        IAsyncResult ar = socket.BeginConnect(m_target, null, null);
                        // Waits at most ConnectTimeout ms (5000 by default). A timeout is turned
                        // into a SocketException with TimedOut, so it takes the same catch path as
                        // a refused connect.
                        if (!ar.AsyncWaitHandle.WaitOne(m_client.ConnectTimeout))
                        {
                            throw new SocketException((int)SocketError.TimedOut);
                        }
                        socket.EndConnect(ar);
                    }
                    catch (Exception ex)
                    {
                        // Closing the socket also drops a connect that is still pending after a
                        // timeout.
                        socket.Close();
                        // Not connected: the service hears of it as a disconnection, so that it
                        // can reconnect.
                        m_client.FireOnException(this, ex);
                        m_client.FireOnDisconnected(this);
                        return;
                    }
                    // Stop may have run while the connect was waiting, and then the fresh socket
                    // is closed rather than attached.
                    if (!m_client.Active)
                    {
                        socket.Close();
                        return;
                    }
                    Attach(socket);
                });
            }
        }

        #endregion
    }
}
