namespace TWS_Interface.Views
{
    /// <summary>
    /// Status bar: user and server information.
    /// </summary>
    public interface IAuthenticationView
    {
        void DisplayUserInfo(string userInfo);

        /// <summary>
        /// serverInfo is a resource key; empty clears the line.
        /// </summary>
        void DisplayServerInfo(string serverInfo);
    }
}
