/*
 * Turns one TCP socket into a stream of delimiter-separated messages that are reported to the
 * host's service. Attach installs a connected socket and resets all buffers. Each BeginReceive
 * delivers one message: ReadCallback appends received bytes to m_pending, CutMessages moves
 * complete messages to m_messages, and ReceiveNext either hands one to the host or reads again.
 * BeginSend writes whole frames under m_sendSync, and Disconnect closes the socket, firing
 * OnDisconnected only for the caller that first finds the connection open. m_sync guards the
 * receive and connection state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Telvirex.TWS.Server.SocketsEx
{
    /// <summary>
    /// A TCP connection that frames messages with its host's delimiter: a sent message gets the
    /// delimiter appended (unless it already ends with it), received bytes are cut at each
    /// delimiter and handed over one message per BeginReceive, without the delimiter. Empty
    /// messages are skipped.
    /// </summary>
    public class BaseSocketConnection : ISocketConnection
    {
        #region Fields

        protected readonly object m_sync = new object();
        /// <summary>
        /// Kept apart from m_sync so that a blocking Send never holds up receiving or Disconnect.
        /// </summary>
        private readonly object m_sendSync = new object();
        protected Socket m_socket;
        /// <summary>
        /// Reused by every read; m_receiving allows only one outstanding read, so ReadCallback
        /// copies the bytes out before the next read can overwrite them.
        /// </summary>
        private readonly byte[] m_readBuffer = new byte[8192];
        private readonly List<byte> m_pending = new List<byte>();
        private readonly Queue<byte[]> m_messages = new Queue<byte[]>();
        private bool m_receiving = false;
        /// <summary>
        /// Set when the message being read has passed MessageMaxSize without a delimiter; its
        /// remaining bytes are thrown away until the next delimiter.
        /// </summary>
        private bool m_skipping = false;
        private bool m_connected = false;
        private IPEndPoint m_localEndPoint = new IPEndPoint(IPAddress.Any, 0);
        private IPEndPoint m_remoteEndPoint;

        #endregion

        #region Properties

        public long ConnectionId { get; private set; }

        public BaseSocketConnectionHost Host { get; private set; }

        public IPEndPoint LocalEndPoint { get { return m_localEndPoint; } }

        public IPEndPoint RemoteEndPoint { get { return m_remoteEndPoint; } }

        public bool CompletelyDisconnected
        {
            get { lock (m_sync) { return !m_connected; } }
        }

        #endregion

        #region Constructor

        internal BaseSocketConnection(BaseSocketConnectionHost host, IPEndPoint remoteEndPoint)
        {
            Host = host;
            ConnectionId = host.NextConnectionId();
            m_remoteEndPoint = remoteEndPoint;
        }

        #endregion

        #region Open / close

        /// <summary>Takes a connected socket and tells the service.</summary>
        internal void Attach(Socket socket)
        {
            lock (m_sync)
            {
                m_socket = socket;
                m_socket.NoDelay = true;
                m_localEndPoint = (IPEndPoint)socket.LocalEndPoint;
                m_remoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
                // Cleared so that a connection attached again, after a reconnect for instance,
                // never delivers bytes or messages left over from its previous socket.
                m_pending.Clear();
                m_messages.Clear();
                m_receiving = false;
                m_skipping = false;
                m_connected = true;
            }
            Host.AddConnection(this);
            Host.FireOnConnected(this);
        }

        /// <summary>Closes the socket; the service is told once per opened connection.</summary>
        internal void Disconnect(bool fireEvent)
        {
            bool wasConnected;
            lock (m_sync)
            {
                // Read and cleared under one lock, so when several threads disconnect at once only
                // the first sees true, and the service gets a single OnDisconnected.
                wasConnected = m_connected;
                m_connected = false;
                if (m_socket != null)
                {
                    // Shutdown may throw when the peer is gone, but Close still runs; a pending
                    // read then completes into ReadCallback, which sees that m_socket has changed
                    // and returns.
                    try { m_socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                    m_socket.Close();
                    m_socket = null;
                }
            }
            Host.RemoveConnection(this);
            if (wasConnected && fireEvent)
            {
                Host.FireOnDisconnected(this);
            }
        }

        public void BeginDisconnect()
        {
            // Queues Disconnect(true) on a pool thread so the caller, such as a service handler,
            // does not wait for the close.
            System.Threading.ThreadPool.QueueUserWorkItem(state => Disconnect(true));
        }

        public virtual IClientSocketConnection AsClientConnection()
        {
            return null;
        }

        #endregion

        #region Send

        public void BeginSend(byte[] buffer)
        {
            if (buffer == null)
            {
                return;
            }
            byte[] frame = buffer;
            // Only a buffer that lacks the delimiter is copied: with a two-byte delimiter, a
            // five-byte buffer becomes a seven-byte frame, while a buffer already ending in the
            // delimiter is sent as is.
            if (!EndsWithDelimiter(buffer))
            {
                frame = new byte[buffer.Length + Host.Delimiter.Length];
                Buffer.BlockCopy(buffer, 0, frame, 0, buffer.Length);
                Buffer.BlockCopy(Host.Delimiter, 0, frame, buffer.Length, Host.Delimiter.Length);
            }
            try
            {
                // One message at a time, so frames never interleave.
                lock (m_sendSync)
                {
                    // Read once into a local so that a Disconnect on another thread cannot null it
                    // between the check and the Send call.
                    Socket socket = m_socket;
                    if (socket == null)
                    {
                        throw new SocketException((int)SocketError.NotConnected);
                    }
                    socket.Send(frame);
                }
                // OnSent gets the caller's buffer, not the frame with the delimiter; the Send
                // above runs synchronously on the calling thread.
                Host.FireOnSent(this, buffer);
            }
            catch (Exception ex)
            {
                Host.FireOnException(this, ex);
            }
        }

        private bool EndsWithDelimiter(byte[] buffer)
        {
            byte[] delimiter = Host.Delimiter;
            if (buffer.Length < delimiter.Length)
            {
                return false;
            }
            for (int i = 0; i < delimiter.Length; i++)
            {
                if (buffer[buffer.Length - delimiter.Length + i] != delimiter[i])
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Receive

        public void BeginReceive()
        {
            lock (m_sync)
            {
                // Each call yields at most one message, so the caller must call BeginReceive again
                // after each OnReceived to get the next one.
                if (m_receiving || !m_connected)
                {
                    return;
                }
                m_receiving = true;
            }
            ReceiveNext();
        }

        /// <summary>Hands over a message already cut, or reads more bytes.</summary>
        private void ReceiveNext()
        {
            byte[] message = null;
            Socket socket;
            lock (m_sync)
            {
                // Messages already cut are delivered first without touching the socket;
                // m_receiving is cleared along with the dequeue so that the next BeginReceive can
                // take the next message.
                if (m_messages.Count > 0)
                {
                    message = m_messages.Dequeue();
                    m_receiving = false;
                }
                socket = m_socket;
            }
            if (message != null)
            {
                Host.FireOnReceived(this, message);
                return;
            }
            if (socket == null)
            {
                return;
            }
            try
            {
                socket.BeginReceive(m_readBuffer, 0, m_readBuffer.Length, SocketFlags.None, ReadCallback, socket);
            }
            catch (Exception)
            {
                Disconnect(true);
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            int read = 0;
            Socket socket = (Socket)ar.AsyncState;
            try
            {
                read = socket.EndReceive(ar);
            }
            catch (Exception)
            {
                read = 0;
            }
            lock (m_sync)
            {
                if (socket != m_socket)
                {
                    // A read of a socket closed since (a client connection may have reconnected).
                    return;
                }
            }
            if (read <= 0)
            {
                // Peer closed, or the socket was closed here.
                lock (m_sync)
                {
                    m_receiving = false;
                }
                Disconnect(true);
                return;
            }
            Exception tooLong = null;
            lock (m_sync)
            {
                for (int i = 0; i < read; i++)
                {
                    m_pending.Add(m_readBuffer[i]);
                }
                tooLong = CutMessages();
            }
            if (tooLong != null)
            {
                Host.FireOnException(this, tooLong);
            }
            // Delivers the first message just cut, or, when only part of a message has arrived,
            // starts another read while m_receiving stays true.
            ReceiveNext();
        }

        /// <summary>
        /// Moves every complete message of m_pending to m_messages (caller holds m_sync). A message
        /// longer than the host's maximum is dropped and reported.
        /// </summary>
        private Exception CutMessages()
        {
            byte[] delimiter = Host.Delimiter;
            int start = 0;
            int tooLong = 0;
            for (int i = 0; i <= m_pending.Count - delimiter.Length; i++)
            {
                bool match = true;
                for (int j = 0; j < delimiter.Length; j++)
                {
                    if (m_pending[i + j] != delimiter[j])
                    {
                        match = false;
                        break;
                    }
                }
                // Example with a delimiter of "|": pending "ab||cd|e" enqueues "ab" at i=2, skips
                // the empty message at i=3, enqueues "cd" at i=6, then removes seven bytes and
                // keeps "e". Setting i to start - 1 makes the scan resume right after each
                // delimiter.
                if (match)
                {
                    if (m_skipping)
                    {
                        // the end of a message already reported too long
                        m_skipping = false;
                    }
                    else if ((Host.MessageMaxSize > 0) && (i - start > Host.MessageMaxSize))
                    {
                        // The message is dropped: with MessageMaxSize 10, an 11-byte message sets
                        // tooLong to 11. Only the last such length in one call is reported, and a
                        // MessageMaxSize of 0 or less turns the check off.
                        tooLong = i - start;
                    }
                    else if (i > start)
                    {
                        m_messages.Enqueue(m_pending.GetRange(start, i - start).ToArray());
                    }
                    start = i + delimiter.Length;
                    i = start - 1;
                }
            }
            m_pending.RemoveRange(0, start);
            // There is no delimiter yet and the message is already too long, so it is reported
            // once, on the call that first sees it, and dropped.
            if ((Host.MessageMaxSize > 0) && (m_pending.Count > Host.MessageMaxSize))
            {
                if (!m_skipping)
                {
                    tooLong = m_pending.Count;
                }
                // the rest of this message is dropped up to its delimiter (a delimiter's start
                // may end the bytes kept)
                m_pending.RemoveRange(0, m_pending.Count - (delimiter.Length - 1));
                // Keeping delimiter.Length - 1 bytes means a delimiter split across two reads is
                // still found; with a one-byte delimiter, nothing is kept.
                m_skipping = true;
            }
            if (tooLong > 0)
            {
                return new MessageLengthException(String.Format("Message longer than {0} bytes ({1}) dropped", Host.MessageMaxSize, tooLong));
            }
            return null;
        }

        #endregion
    }
}
