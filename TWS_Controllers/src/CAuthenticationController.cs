/*
 * Holds the login screen's state as bindable properties for the server, credentials and options,
 * saves them through CConfig and copies them into the static CDataUtils. The constructor fills
 * these from the saved config. The login view must be set through SetView before LoadUser runs,
 * because LoadUser and authUser report progress to it without null checks. LoadUser either replays
 * the saved login (auto-connect) or applies the typed values through SetLogin. authUser then
 * judges success from the token and the user profile, and the outcome goes to the login view's
 * IsAuthenticated. GetUserDisplayInfo expects CDataUtils.UserProfile to be non-null.
 */
using System;
using System.Linq;
using DorsaLix;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Launch;
using TWS_Models.WebManager;
using TWS_Interface.Controllers;
using System.ComponentModel;
using TWS_Interface.Views;
namespace TWS_Controllers
{
    public class CAuthenticationController : IAuthenticationController, INotifyPropertyChanged
    {
        /// <summary>
        /// Main view that receives the user summary line; GetUserDisplayInfo does nothing while it
        /// is null.
        /// </summary>
        private IAuthenticationView _authenticationView;
        /// <summary>
        /// Login view that receives progress messages and the final authentication result.
        /// </summary>
        private IAuthenticationLoginView _authenticationLoginView;
        private bool isRememberUsername;
        private bool isAutoConnect;
        public bool IsRememberUsername
        {
            get { return isRememberUsername; }
            set { isRememberUsername = value; OnPropertyChanged("IsRememberUsername"); }
        }
        public bool IsAutoConnect
        {
            get { return isAutoConnect; }
            set { isAutoConnect = value; OnPropertyChanged("IsAutoConnect"); }
        }
        string _serverName;
        public string ServerName
        {
            get 
            {
                // A null or empty value falls back to the saved config each time it is read, so
                // setting an empty name makes the next read show the configured server again.
                if (string.IsNullOrEmpty(_serverName))
                {
                    _serverName = CConfig.Instance.ServerName;
                }
                return _serverName; 
            }
            set { _serverName = value; OnPropertyChanged("ServerName"); }
        }
        string _version = string.Empty;
        public string Version
        {
            get 
            {
                try
                {
                    // With no version set, a fixed default label is returned; otherwise the stored
                    // value is prefixed with "V ".
                    if (string.IsNullOrEmpty(_version))
                    {
                        return "V 4.2.17xxx";
                    }
                    else
                    {
                        return "V " + _version;
                    }
                }
                catch (Exception ex)
                {
                    CLogger.Error(ex);
                    return "V 4.2.17xxx";
                }
                
            }
            set { _version = value; OnPropertyChanged("Version"); }
        }
        string _username;
        public string Username
        {
            get { return _username; }
            set { _username = value; OnPropertyChanged("Username"); }
        }
        string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); }
        }
        bool _isAuthorizedAlerter = false;
        public Boolean IsAuthorizedAlerter
        {
            // This is recomputed on every read from the current profile and never raises
            // PropertyChanged, so bindings only see changes when they read it again.
            get
            {
                _isAuthorizedAlerter = false;
                // A missing profile or application list counts as not authorized, not as an error.
                if (CDataUtils.UserProfile != null && CDataUtils.UserProfile.AuthorizedApplications != null)
                {
                    string app = CDataUtils.UserProfile.AuthorizedApplications.FirstOrDefault(u => u == "TWS-ALT");
                    if (app != null)
                    {
                        _isAuthorizedAlerter = true;
                    }
                    else
                    {
                        _isAuthorizedAlerter = false;
                    }
                }
                else
                {
                    _isAuthorizedAlerter = false;
                }
                return _isAuthorizedAlerter;
            }
            
        }

        public CAuthenticationController()
        {
            IsRememberUsername = CConfig.Instance.IsRememberUsername;
            IsAutoConnect = CConfig.Instance.IsAutoConnect;
            // Saved credentials are loaded only when remembering is enabled; otherwise Username
            // and Password stay null.
            if (IsRememberUsername)
            {
                Username = CConfig.Instance.Login;
                Password = CConfig.Instance.Password;
            }
        }

        public void SetView(IAuthenticationView view)
        {
            _authenticationView = view;
        }

        public void SetView(IAuthenticationLoginView view)
        {
            _authenticationLoginView = view;
        }

        /// <summary>
        /// The isAutoConnect argument picks the path; the IsAutoConnect property is used only on
        /// the manual path, where it is saved again through SetLogin.
        /// </summary>
        public void LoadUser(bool isAutoConnect = false)
        {
            try
            {
                CLogger.Info("LoadUser 0");
                bool loaded = false;
                _authenticationLoginView.DisplayInfos("Load Config");

                // After a restart both branches are skipped, so loaded stays false and the login
                // view is told authentication failed.
                if (!CConfig.Instance.IsRestart)
                {
                    CLogger.Info("LoadUser 1");
                    if (isAutoConnect)
                    {
                        CLogger.Info("LoadUser 2");
                        // Auto-connect needs both saved flags; if either is off, nothing is
                        // authenticated and loaded stays false.
                        if (CConfig.Instance.IsRememberUsername && CConfig.Instance.IsAutoConnect)
                        {
                            CLogger.Info("LoadUser 3");
                            // An incomplete config skips re-applying the saved login, but authUser
                            // still runs with whatever state CDataUtils already holds.
                            if (CConfig.Instance.isComplete())
                            {
                                CLogger.Info("LoadUser 4");
                                this.SetLogin(CConfig.Instance.ServerName, CConfig.Instance.Login, CConfig.Instance.Password, true, true);
                            }
                            loaded = authUser(loaded);
                            CLogger.Info("LoadUser 5 - authUser = " + loaded);
                        }
                    }
                    else
                    {
                        // The manual path saves whatever the user typed, even when authentication
                        // then fails.
                        this.SetLogin(ServerName, Username, Password, IsAutoConnect, IsRememberUsername);
                        loaded = authUser(loaded);
                        CLogger.Info("LoadUser 6 - authUser = " + loaded);
                    }
                }
                if (CConfig.Instance.IsRestart)
                {
                    CLogger.Info("LoadUser 7 ");
                    // The restart flag is consumed here and saved, so the next call authenticates
                    // normally.
                    CConfig.Instance.IsRestart = false;
                    CConfig.Instance.Save();
                }

                CDataUtils.ServerName = CConfig.Instance.ServerName;
                // IsAuthenticated is reached only when no exception occurs; an exception is logged
                // and the view gets no result.
                _authenticationLoginView.IsAuthenticated(loaded);
                CLogger.Info("LoadUser end ");
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

        }

        /// <summary>
        /// Returns the loaded value passed in unless every check succeeds. It returns true only
        /// with a non-empty token, a profile with at least one device and "TWS-SMT" among the
        /// authorized applications; each failing step shows its own message.
        /// </summary>
        private bool authUser(bool loaded)
        {
            try
            {
                _authenticationLoginView.DisplayInfos("Get My token");

                CDataUtils.Token = string.Empty;

                if (CDataUtils.Token == string.Empty)
                {
                    _authenticationLoginView.DisplayInfos(CDataUtils.TokenError);
                }
                else
                {
                    _authenticationLoginView.DisplayInfos("Get UserProfile");
                    if (CDataUtils.Token != string.Empty)
                    {                        
                        if (CDataUtils.UserProfile != null && CDataUtils.UserProfile.User.Devices.Count > 0)
                        {
                            if (CDataUtils.UserProfile.AuthorizedApplications.FirstOrDefault(u => u == "TWS-SMT") != null)
                            {
                                loaded = true;
                            }
                            else
                            {
                                _authenticationLoginView.DisplayInfos("Licensing Error");
                            }
                        }
                        else
                        {
                            _authenticationLoginView.DisplayInfos("User profile loading Error");
                        }
                    }                    
                }                
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return loaded;
        }

        public void SetLogin(String serverName, String username, String password, bool isAutoConnect, bool isRememberUser)
        {
            // Clearing the token and profile first keeps a previous session from outliving a
            // credential change.
            CDataUtils.Token = string.Empty;
            CDataUtils.UserProfile = null;

            // Each chained assignment writes the same value to the config, to CDataUtils and to
            // the bound property, which raises PropertyChanged.
            CConfig.Instance.Login = CDataUtils.UserName = Username = username;
            CConfig.Instance.Password = CDataUtils.Password = Password = password;
            CConfig.Instance.ServerName = CDataUtils.ServerName = ServerName = serverName;
            CConfig.Instance.IsAutoConnect = IsAutoConnect = isAutoConnect;
            CConfig.Instance.IsRememberUsername = IsRememberUsername = isRememberUser;

            // The web services manager instance is cleared before saving, so the new server and
            // credentials are not mixed with the old instance.
            CWebServicesManager.Instance = null;
            CConfig.Instance.Save();
        }

        public void GetUserDisplayInfo()
        {
            if (this._authenticationView != null)
            {
                // Throws if UserProfile is null, because only the view is checked. With devices
                // present, the line reads as the username, " - ", and the first device's number.
                if (CDataUtils.UserProfile.User.Devices.Count > 0)
                {
                    this._authenticationView.DisplayUserInfo(CDataUtils.UserProfile.User.UserInfos.Username + " - " + CDataUtils.UserProfile.User.Devices[0].Number);
                }
                else
                {
                    // The missing-number message goes to the login view, because the main view has
                    // no message method here.
                    if (this._authenticationLoginView != null)
                    {
                        this._authenticationLoginView.DisplayInfos("User don't have a phone number");
                    }
                }                
            }
        }
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if a subscriber leaves in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion        
    }
}
