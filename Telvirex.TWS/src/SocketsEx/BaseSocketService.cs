namespace Telvirex.TWS.Server.SocketsEx
{
    /// <summary>
    /// Receives the events of the connections of a socket host (server or client). Every handler
    /// is empty here; a service overrides the ones it needs.
    /// </summary>
    public abstract class BaseSocketService
    {
        #region Events

        public virtual void OnConnected(ConnectionEventArgs e)
        {
        }

        public virtual void OnSent(MessageEventArgs e)
        {
        }

        public virtual void OnReceived(MessageEventArgs e)
        {
        }

        public virtual void OnException(ExceptionEventArgs e)
        {
        }

        public virtual void OnDisconnected(ConnectionEventArgs e)
        {
        }

        #endregion
    }
}
