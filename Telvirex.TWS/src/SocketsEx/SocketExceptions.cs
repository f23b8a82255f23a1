using System;

namespace Telvirex.TWS.Server.SocketsEx
{
    /// <summary>
    /// A received message grew over the host's maximum message size before its delimiter came;
    /// the bytes received so far are dropped and the connection is kept.
    /// </summary>
    public class MessageLengthException : Exception
    {
        public MessageLengthException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The host was given no delimiter to frame its messages with.
    /// </summary>
    public class BadDelimiterException : Exception
    {
        public BadDelimiterException(string message)
            : base(message)
        {
        }
    }
}
