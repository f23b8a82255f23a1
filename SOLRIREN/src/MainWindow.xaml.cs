using System;
using System.Windows;
using TWS_ContextPO;
using TWS_Interface.Views;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Launch;

namespace SOLRIREN
{
    /// <summary>
    /// The program's window. It opens on the login panel and is the login view of the
    /// authentication controller; once the user is authenticated, the console (MainUserControl)
    /// takes its place. The window has no frame: the console draws its own title bar.
    /// </summary>
    public partial class MainWindow : Window, IAuthenticationLoginView
    {
        public MainWindow()
        {
            try
            {
                InitializeComponent();

                // Opens on the screen the console was last closed or moved on (MainUserControl
                // stores its number).
                int screenNumber;
                System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                if (int.TryParse(CConfig.Instance.ScreenNumber, out screenNumber) && screenNumber > 0 && screenNumber < screens.Length)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = screens[screenNumber].WorkingArea.Left;
                    Top = screens[screenNumber].WorkingArea.Top;
                }

                loginPanel.onLoginCancel += loginPanel_onLoginCancel;
                CContextPO.Controllers.Authentication.SetView(this);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #region IAuthenticationLoginView

        /// <summary>
        /// Progress and error messages of the login, shown in the login panel.
        /// </summary>
        public void DisplayInfos(string info)
        {
            try
            {
                loginPanel.infos.Text = info;
                loginPanel.infos.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// true: the alerter information is read from the alerter preferences, the user's
        /// language is applied and the console replaces the login panel. false: the login form
        /// comes back, under the last message.
        /// </summary>
        public void IsAuthenticated(bool isAuthenticated)
        {
            try
            {
                if (isAuthenticated)
                {
                    // Ringing and queued calls open a toast only for a user licensed for the alerter.
                    if (CContextPO.Controllers.Authentication.IsAuthorizedAlerter)
                    {
                        SOLRIREN.Alerter.Alerter.Init();
                    }
                    CDataUtils.InitAlerterInformation(CContextPO.Controllers.PreferenceController.GetParameter<string>("AlerterMode"),
                                                      CContextPO.Controllers.PreferenceController.GetParameter<string>("AlerterUrl"),
                                                      CContextPO.Controllers.PreferenceController.GetParameter<string>("AlerterWidth"),
                                                      CContextPO.Controllers.PreferenceController.GetParameter<string>("AlerterHeight"));
                    // Texts, clock and date follow the language saved in the user's profile, if any.
                    string culture = CContextPO.Controllers.PreferenceController.GetParameterValue("Culture");
                    if (!string.IsNullOrEmpty(culture))
                    {
                        WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo(culture);
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            try
            {
                if (isAuthenticated)
                {
                    Content = new MainUserControl(this);
                }
                else
                {
                    loginPanel.loginGrid.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// When the saved configuration asks for an automatic login, or a "Disconnect" restart is
        /// pending, LoadUser(true) runs: it logs in only a remembered user with auto-connect, and
        /// after a restart it clears the pending flag and leaves the login form shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CConfig.Instance.IsAutoConnect || CConfig.Instance.IsRestart)
                {
                    CContextPO.Controllers.Authentication.LoadUser(true);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void loginPanel_onLoginCancel()
        {
            Close();
        }
    }
}
