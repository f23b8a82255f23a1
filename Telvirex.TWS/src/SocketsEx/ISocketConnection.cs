using System.Net;

namespace Telvirex.TWS.Server.SocketsEx
{
    /// <summary>
    /// One framed connection of a socket host. Every Begin* call returns at once; the result is
    /// reported to the host's service (OnSent, OnReceived, OnDisconnected, OnException).
    /// </summary>
    public interface ISocketConnection
    {
        /// <summary>Id of the connection, kept across the reconnects of a client connection.</summary>
        long ConnectionId { get; }

        /// <summary>Host that owns the connection.</summary>
        BaseSocketConnectionHost Host { get; }

        /// <summary>Last local end point (0.0.0.0:0 while a client connection never connected).</summary>
        IPEndPoint LocalEndPoint { get; }

        IPEndPoint RemoteEndPoint { get; }

        /// <summary>True once the socket is closed.</summary>
        bool CompletelyDisconnected { get; }

        /// <summary>Sends one message; the host appends the delimiter unless the message already ends with it.</summary>
        void BeginSend(byte[] buffer);

        /// <summary>Asks for the next message (one OnReceived per call).</summary>
        void BeginReceive();

        void BeginDisconnect();

        /// <summary>The client view of the connection, null for a connection accepted by a server.</summary>
        IClientSocketConnection AsClientConnection();
    }

    /// <summary>
    /// A connection opened by a SocketClient, which can connect again to the same end point.
    /// </summary>
    public interface IClientSocketConnection : ISocketConnection
    {
        /// <summary>Connects again after the host's reconnect delay, keeping the connection id.</summary>
        void BeginReconnect();
    }
}
