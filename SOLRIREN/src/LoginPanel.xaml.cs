/*
 * Collects the server, login and password and hands them to the Authentication controller. The
 * constructor records the running assembly's file version on Authentication, and a mouse press
 * anywhere on the panel drags the main window. The OK button or a Return key starts Connect on a
 * pool task. Connect swaps the login grid for a loading message on the UI thread, waits half a
 * second, then sets the login and loads the user on the UI thread. Cancel raises onLoginCancel to
 * its subscriber.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TWS_ContextPO;
using TWS_Logger;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;
using DradeNix;
using Microsoft.Win32;

namespace SOLRIREN
{
    public partial class LoginPanel : UserControl
    {
        public delegate void LoginCancel();
        public event LoginCancel onLoginCancel;

        public LoginPanel()
        {
            try
            {
                InitializeComponent();
                getVersion();

                this.MouseLeftButtonDown += new MouseButtonEventHandler(LoginPanel_MouseLeftButtonDown);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        void LoginPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)

        {
            try
            {
                // DragMove throws unless the left button is pressed; that exception is caught and
                // logged.
                Application.Current.MainWindow.DragMove();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void getVersion()
        {
            try
            {
                // FileVersion is stored as read and is null when the assembly carries no version
                // resource.
                string fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                CContextPO.Controllers.Authentication.Version = fileVersion;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void ButtonLoginCancel_Click(object sender, RoutedEventArgs e)
        {
            // Raised only when a subscriber is attached.
            if (onLoginCancel != null)
                onLoginCancel.Invoke();
        }

        private void buttonLoginOk_Click(object sender, RoutedEventArgs e)
        {
            // Runs Connect off the UI thread so its Thread.Sleep does not freeze the window; each
            // click starts another task.
            Task.Factory.StartNew(Connect);
        }

        // J'utilise une tâche dans laquelle j'appelle cette méthode pour atteindre le bon thread appeler par la vue pour modifier l'interface
        private void Connect()
        { 
            try
            {
               
                    Application.Current.ExecOnUiThread(() =>
                    {
                        loginGrid.Visibility = Visibility.Collapsed;
                        infos.Visibility = Visibility.Visible;
                        infos.Text = SOLRIREN.Resources.resources.ResourceManager.GetString("Loading");
                    });
                    // The pause on the background thread gives the UI time to render the loading
                    // text before the login block runs.
                    Thread.Sleep(500);

                    Application.Current.ExecOnUiThread(() =>
                    {
                        // The fields are read inside the UI-thread block because WPF controls may
                        // only be accessed from their own thread. The auto-connect and
                        // remember-username flags are passed back unchanged from Authentication.
                        CContextPO.Controllers.Authentication.SetLogin(ServerText.Text, LoginText.Text, PasswordText.Password, CContextPO.Controllers.Authentication.IsAutoConnect, CContextPO.Controllers.Authentication.IsRememberUsername);
                        CContextPO.Controllers.Authentication.LoadUser(false);
                    });
            }
            catch(Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example");
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // A focused button already acted on the key-down of Return (OK connected), so
                // only Return from the other children starts a connection, once per key press.
                if (e.Key == Key.Return && !(e.OriginalSource is System.Windows.Controls.Primitives.ButtonBase))
                {
                    Task.Factory.StartNew(Connect);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
    }
}
