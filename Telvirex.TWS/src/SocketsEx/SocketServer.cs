/*
 * Accepts TCP clients on every end point given to AddListener and turns each accepted socket into
 * a BaseSocketConnection attached to this host. Start binds one TcpListener per end point and arms
 * an asynchronous accept on each one. AcceptCallback arms the next accept before it handles the
 * socket it got, so one listener serves clients one after another without a loop. m_listeners'
 * lock guards Start, Stop and ListenerEndPoints. Stop clears Active and stops the listeners, which
 * makes the pending accepts fail and end quietly, and then closes the open connections.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using TWS_Constants;

namespace Telvirex.TWS.Server.SocketsEx
{
    /// <summary>
    /// Server host: accepts TCP connections on its listeners and hands them to its service.
    /// Messages are framed with CDelimiter's delimiter unless another one is given.
    /// </summary>
    public class SocketServer : BaseSocketConnectionHost
    {
        #region Fields

        private readonly List<IPEndPoint> m_endPoints = new List<IPEndPoint>();
        private readonly List<TcpListener> m_listeners = new List<TcpListener>();

        #endregion

        #region Constructors

        /// <summary>
        /// Frames with CDelimiter.STATICDELIMITER and a message limit of 1048576 bytes.
        /// </summary>
        public SocketServer(BaseSocketService socketService, int messageMaxSize = 1024 * 1024)
            : this(socketService, CDelimiter.STATICDELIMITER, messageMaxSize)
        {
        }

        public SocketServer(BaseSocketService socketService, byte[] delimiter, int messageMaxSize = 1024 * 1024)
            : base(socketService, delimiter, messageMaxSize)
        {
        }

        #endregion

        #region Listeners

        public void AddListener(IPEndPoint localEndPoint)
        {
            // Unlocked and read only by Start, so an end point added while running is used only
            // after Stop and Start again.
            m_endPoints.Add(localEndPoint);
        }

        /// <summary>The bound end points once started (the real port when 0 was asked).</summary>
        public IPEndPoint[] ListenerEndPoints
        {
            get
            {
                lock (m_listeners)
                {
                    // Program listens on loopback port 0 and reads the port the system picked from
                    // here.
                    return m_listeners.ConvertAll(l => (IPEndPoint)l.LocalEndpoint).ToArray();
                }
            }
        }

        public override void Start()
        {
            lock (m_listeners)
            {
                // A second Start while running does nothing and binds no listener twice.
                if (Active)
                {
                    return;
                }
                foreach (IPEndPoint endPoint in m_endPoints)
                {
                    TcpListener listener = new TcpListener(endPoint);
                    // Set before listener.Start binds the socket, the only point where the option
                    // still takes effect.
                    listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    listener.Start();
                    m_listeners.Add(listener);
                    // The listener travels as the state, so the callback knows which listener to
                    // end and re-arm.
                    listener.BeginAcceptSocket(AcceptCallback, listener);
                }
                Active = true;
            }
        }

        public override void Stop()
        {
            lock (m_listeners)
            {
                Active = false;
                foreach (TcpListener listener in m_listeners)
                {
                    listener.Stop();
                }
                m_listeners.Clear();
            }
            CloseConnections();
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;
            Socket socket = null;
            try
            {
                // EndAcceptSocket throws once Stop has stopped this listener; returning without
                // re-arming ends that accept loop.
                socket = listener.EndAcceptSocket(ar);
            }
            catch (Exception)
            {
                // Listener stopped.
                return;
            }
            try
            {
                // The next accept is armed before this client is handled, so a new client is never
                // left waiting on this one. A failure here means the listener stopped in the
                // meantime.
                listener.BeginAcceptSocket(AcceptCallback, listener);
            }
            catch (Exception)
            {
            }
            // Covers a Stop that ran between the accept and this point: the client is dropped
            // instead of joining a stopped host.
            if (!Active)
            {
                socket.Close();
                return;
            }
            BaseSocketConnection connection = new BaseSocketConnection(this, (IPEndPoint)socket.RemoteEndPoint);
            connection.Attach(socket);
        }

        #endregion
    }
}
