/*
 * Shows the signed-in user, the server line, any call-forwarding target and the status icon, and
 * lets the operator change status from a menu. The constructor registers the control as the view
 * of the authentication and events controllers, which then fill it through DisplayUserInfo,
 * DisplayServerInfo and ShowForwardInfo. ShowForwardInfo sets IsForwarded, which the online menu
 * choice reads. The offline choice reaches the shared popup through MainUserControl.Instance, and
 * the disconnect choice restarts the application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TWS_Interface.Views;
using TWS_Constants;
using TWS_ContextPO;
using TWS_Logger;
using WPFLocalizeExtension.Engine;

namespace SOLRIREN
{
    public partial class statusTWSControl : UserControl, IAuthenticationView
    {
        /// <summary>
        /// Assigned last in the constructor, after LoadUser; if InitializeComponent or LoadUser
        /// throws, the exception is swallowed and Instance is left unset.
        /// </summary>
        public static statusTWSControl Instance;

        /// <summary>
        /// A delegate type only; no member here uses it.
        /// </summary>
        public delegate void LoginError(string error);

        /// <summary>
        /// Set by ShowForwardInfo: true while a forwarding target is shown.
        /// </summary>
        public Boolean IsForwarded;

        public statusTWSControl()
        {
            try
            {
                InitializeComponent();
                // The server line stays hidden and the user name reads "..." until the controllers
                // call DisplayServerInfo and DisplayUserInfo.
                serverText.Visibility = Visibility.Hidden;
                userText.Text = "...";
                LoadUser();
                Instance = this;      
            }
            catch { }
        }

        public void LoadUser()
        {
            // Both views are registered before GetUserDisplayInfo runs, so anything it passes back
            // to the view can reach this control.
            CContextPO.Controllers.Authentication.SetView(this);
            CContextPO.Controllers.Events.SetView(this);
            CContextPO.Controllers.Authentication.GetUserDisplayInfo();
        }

        public void DisplayUserInfo(string userInfo)
        {
            userText.Text = userInfo;
        }

        public void DisplayServerInfo(string serverInfo)
        {
            serverText.Visibility = Visibility.Visible;
            serverText.Text = string.Empty;
            if (!string.IsNullOrEmpty(serverInfo))
            {
                // serverInfo is a resource key, not display text; an empty value leaves the line
                // blank but still visible.
                serverText.Text = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", serverInfo, LocalizeDictionary.Instance.Culture);
            }
        }

        public void ShowForwardInfo(string forwardNumber)
        {
            // Null and empty both clear the text and reset IsForwarded.
            if (String.IsNullOrEmpty(forwardNumber))
            {
                forwardInfo.Text = "";
                IsForwarded = false;
            }
            else
            {
                // Example: a target of 1234 shows as " (<localized ForwardTo, lower case> :
                // 1234)".
                forwardInfo.Text = " (" + LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "ForwardTo", LocalizeDictionary.Instance.Culture).ToLower() + " : " + forwardNumber + ")";
                IsForwarded = true;
            }
        }


        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    MenuItem item = sender as MenuItem;
                    if (item != null)
                    {
                        // The menu item's Name picks the action; any other name does nothing.
                        switch (item.Name)
                        {
                            case "online":
                                statusTWS.SetBinding(Image.SourceProperty, "OnLine");
                                //Code du délestage -> Lien fonction masquage du délestage
                                CContextPO.Controllers.StatusController.SetOnlineStatusTws(IsForwarded);
                                if (IsForwarded)
                                {
                                    ShowForwardInfo("");
                                }
                                break;
                            case "offline":
                                statusTWS.SetBinding(Image.SourceProperty, "OffLine");
                                // The icon changes even if the popup does not open, which happens
                                // when the shared ModalWindow is already showing another dialog.
                                MainUserControl.Instance.showPopUpDisconnect();
                                break;
                            case "disconnect":
                                statusTWS.SetBinding(Image.SourceProperty, "Disconnect");
                                // IsRestart is saved before the restart so the new process can
                                // read it. Application.Restart starts a new instance, then
                                // Shutdown ends this one.
                                TWS_Models.Launch.CConfig.Instance.IsRestart = true;
                                TWS_Models.Launch.CConfig.Instance.Save();
                                System.Windows.Forms.Application.Restart();
                                System.Windows.Application.Current.Shutdown();
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
    }
}
