using System;

namespace Telvirex.TWS.Server.SocketsEx
{
    /// <summary>
    /// Connection opened or closed.
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        public ISocketConnection Connection { get; private set; }

        public ConnectionEventArgs(ISocketConnection connection)
        {
            Connection = connection;
        }
    }

    /// <summary>
    /// One message sent or received, without the delimiter.
    /// </summary>
    public class MessageEventArgs : ConnectionEventArgs
    {
        public byte[] Buffer { get; private set; }

        public MessageEventArgs(ISocketConnection connection, byte[] buffer)
            : base(connection)
        {
            Buffer = buffer;
        }
    }

    /// <summary>
    /// An error on a connection.
    /// </summary>
    public class ExceptionEventArgs : ConnectionEventArgs
    {
        public Exception Exception { get; private set; }

        public ExceptionEventArgs(ISocketConnection connection, Exception exception)
            : base(connection)
        {
            Exception = exception;
        }
    }
}
