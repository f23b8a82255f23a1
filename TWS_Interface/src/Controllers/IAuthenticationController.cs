/*
 * Defines the contract for a login controller: the settings a login form binds to, two ways to
 * attach a view, and calls that load the user, record new credentials and fetch display
 * information.
 */
using TWS_Interface.Views;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// Login: credentials kept in the local configuration, token, profile and licences.
    /// </summary>
    public interface IAuthenticationController
    {
        bool IsRememberUsername { get; set; }
        bool IsAutoConnect { get; set; }
        string ServerName { get; set; }
        string Version { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        /// <summary>
        /// Has only a getter, so callers can read it but, unlike the login settings above, cannot
        /// set it.
        /// </summary>
        bool IsAuthorizedAlerter { get; }

        void SetView(IAuthenticationView view);
        void SetView(IAuthenticationLoginView view);
        void LoadUser(bool isAutoConnect = false);
        void SetLogin(string serverName, string username, string password, bool isAutoConnect, bool isRememberUser);
        void GetUserDisplayInfo();
    }
}
