/*
 * Hosts the main screen of the window and wires it to the shared controllers. On construction it
 * registers itself as the static instance and as the view of the CTI and relation-calls
 * controllers, starts socket events and monitoring, and starts a one-minute clock refresh.
 * Title-bar buttons drive the owning MainWindow's state, and its StateChanged event swaps the
 * restore/maximise button style. One shared ModalWindow hosts the disconnect, contacts and
 * preference popups, and each opens only when no popup is open. The last-transfer panel is shown
 * by ShowLastTransfert and hidden one second after HideLastTransfert, or at once by its close
 * button. The screen index is written to the config on drag and on close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TWS_Constants;
using TWS_Interface;
using TWS_Interface.Views;
using SOLRIREN.Popup;
using SOLRIREN.Preference;
using SOLRIREN.ResultSpace;
using TWS_ContextPO;
using TWS_Logger;
using System.Resources;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;
using System.Linq;

namespace SOLRIREN
{
    /// <summary>
    /// Logique d'interaction pour MainUserControl.xaml
    /// </summary>
    public partial class MainUserControl : UserControl, ICallView, IRelationsCallsView
    {
        /// <summary>
        /// Static handle set in the constructor; each new instance replaces the previous one.
        /// </summary>
        public static MainUserControl Instance;

        /// <summary>
        /// One popup is shared by every dialog opened here; the isOpen checks stop a second dialog
        /// from replacing the content of one already open.
        /// </summary>
        public TWS_SharedComponents.CPopUp ModalWindow = new TWS_SharedComponents.CPopUp();
        private MainWindow mainWindow;

        /// <summary>
        /// One-shot delay for hiding the last-transfer panel: HideLastTransfert starts it and its
        /// first tick stops it, so the panel hides one second after the last HideLastTransfert
        /// call.
        /// </summary>
        private DispatcherTimer dtLastTransfert = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 1) };

        public MainUserControl(MainWindow _mainWindow)
        {
            try
            {
                // Assigned before InitializeComponent, so the static handle exists even if a later
                // step throws, since exceptions here are only logged.
                Instance = this;

                InitializeComponent();

                // The button starts with the maximise style; MainWindow_StateChanged keeps it in
                // step with the window afterwards.
                Rest_Max.Style = (Style)FindResource("MaximiseButton");
                
                mainWindow = _mainWindow;
                mainWindow.StateChanged += MainWindow_StateChanged;

                InitPO();

                // The panel binds to the controller's LastTransfert object; close_Click_1 clears
                // that same object.
                myResultBinding.DataContext = CContextPO.Controllers.RelationCallsController.LastTransfert;
                CContextPO.Controllers.RelationCallsController.SetView(this);
                dtLastTransfert.Tick += dtLastTransfert_Tick;

                CContextPO.Controllers.StatusController.SetOnlineStatusTws(true);

                // The culture is read inside SetTimes, so re-running it on a language change shows
                // time and date in the new language at once instead of at the next minute tick.
                CContextPO.Controllers.PreferenceController.LocalizeEvent += PreferenceController_LocalizeEvent;
            }
            catch (Exception e) { CLogger.Error(e); }
        }

        private void PreferenceController_LocalizeEvent(object sender, EventArgs e)
        {
            try
            {
                SetTimes();
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }
        #region PopUp

        /// <summary>
        /// Any state other than Maximized, including Minimized, gets the maximise style.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (mainWindow.WindowState == WindowState.Maximized)
            {
                Rest_Max.Style = (Style)FindResource("RestoreButton");
            }
            else
            {
                Rest_Max.Style = (Style)FindResource("MaximiseButton");
            }
        }

        private void InitPO()
        {
            try
            {
                CLogger.Info("Main UserControl -> InitPO -> CreateSocketEvent");
                // Order of steps: socket events for the configured server, then this control
                // registered as the CTI view, then monitoring started, then the clock.
                CContextPO.Controllers.Events.CreateSocketEvent(TWS_Models.CDataUtils.ServerName);
                CLogger.Info("Main UserControl -> InitPO -> WebStartMonitor");
                CContextPO.Controllers.CTIController.SetView(this);
                CContextPO.Controllers.CTIController.WebStartMonitor("TWS_CAL");

                TimePoManager();
            }
            catch (Exception e) { CLogger.Error(e); }
        }

        public void showPopUpDisconnect()
        {
            try
            {
                // With a popup already open the disconnect dialog is not shown and the call
                // returns silently.
                if (!ModalWindow.isOpen)
                {
                    // Attached to this control's LayoutRoot, whereas the contact and preference
                    // dialogs attach to the result panel's LayoutRootContact.
                    ModalWindow.Parent = LayoutRoot;
                    ModalWindow.Content = new ChangeStatus();
                    ModalWindow.Show();
                }
            }
            catch (Exception e) { CLogger.Error(e); }
        }
        #endregion

        #region ToolkitWS
        /// <summary>
        /// Only a "MakeCallByDefaultDevice" result of exactly "ok" has an effect, clearing the
        /// search bar; every other name or result is only logged.
        /// </summary>
        public void resultToolKitWS(string wsName, string resultWs)
        {
            try
            {
                CLogger.Info("Main UserControl -> resultToolKitWS -> " + wsName + " : " + resultWs);

                switch (wsName)
                {
                    case "MakeCallByDefaultDevice":
                        if (resultWs == "ok")
                        {
                            SearchBar.Instance.SearchTextEmpty();
                        }
                        break;
                }
            }
            catch (Exception e) { CLogger.Error(e); }
        }
        #endregion

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Records the screen whose working area holds the window's top-left corner. The
                // loop does not stop at a match, so where areas meet the highest matching index
                // wins; if none matches, the previous ScreenNumber is kept.
                if (System.Windows.Forms.Screen.AllScreens.Count() > 1)
                {
                    for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Count(); i++)
                    {
                        System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;
                        if (Application.Current.MainWindow.Left >= workingArea.Left && Application.Current.MainWindow.Left <= workingArea.Right && Application.Current.MainWindow.Top >= workingArea.Top && Application.Current.MainWindow.Top <= workingArea.Bottom)
                        {
                            TWS_Models.Launch.CConfig.Instance.ScreenNumber = i.ToString();
                        }
                    }
                }
                else
                {
                    TWS_Models.Launch.CConfig.Instance.ScreenNumber = "0";
                }
                // Tabs and the configuration (screen, alerter preferences) are saved before the
                // window closes.
                CContextPO.Controllers.TabsController.SaveTabs();
                TWS_Models.Launch.CConfig.Instance.Save();

                // Closing is the last step; if saving throws, the catch logs it and the window
                // stays open.
                mainWindow.Close();
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }

        private void buttonContactListMananger_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                if (!ModalWindow.isOpen)
                {
                    // Contacts and preferences share the result panel's LayoutRootContact as popup
                    // host.
                    ModalWindow.Parent = resultPanel.LayoutRootContact;

                    ModalWindow.Content = new SOLRIREN.Contacts.ContactsListManager();
                    ModalWindow.Show();
                }
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }

        private void buttonPreference_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ModalWindow.isOpen)
                {
                    ModalWindow.Parent = resultPanel.LayoutRootContact;
                    ModalWindow.Content = new SOLRIREN.Preference.WindowPreference();
                    ModalWindow.Show();
                }
            }
            catch (Exception ex) { CLogger.Error("Open Preference Error : " + ex.Message); }
        }

        private void Minimise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainWindow.WindowState = WindowState.Minimized;
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }

        /// <summary>
        /// Minimized matches neither branch, so the button does nothing in that state.
        /// </summary>
        private void Rest_Max_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mainWindow.WindowState == WindowState.Maximized)
                {
                    mainWindow.WindowState = WindowState.Normal;
                }
                else if (mainWindow.WindowState == WindowState.Normal)
                {
                    mainWindow.WindowState = WindowState.Maximized;
                }
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Subscribed on every press and removed by the handler on its first call, which
                // comes with the first movement of the drag.
                Application.Current.MainWindow.LocationChanged += MainWindow_LocationChanged;
                Application.Current.MainWindow.DragMove();
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }

        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                Application.Current.MainWindow.LocationChanged -= MainWindow_LocationChanged;
                if (System.Windows.Forms.Screen.AllScreens.Count() > 1)
                {
                    // Only screens 0 and 1 are considered: the window counts as on screen 1 when
                    // its restore-bounds left edge lies right of screen 1's left edge. For
                    // example, with screen 1 starting at 1920, a window at 2000 gives "1" and one
                    // at 100 gives "0".
                    if (((Window)sender).RestoreBounds.Left > System.Windows.Forms.Screen.AllScreens[1].Bounds.Left)
                    {
                        TWS_Models.Launch.CConfig.Instance.ScreenNumber = "1";
                    }
                    else
                    {
                        TWS_Models.Launch.CConfig.Instance.ScreenNumber = "0";
                    }
                }
                else
                {
                    TWS_Models.Launch.CConfig.Instance.ScreenNumber = "0";
                }
                // Saved straight away, not only at close.
                TWS_Models.Launch.CConfig.Instance.Save();
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }

        private void TimePoManager()
        {
            try
            {
                // Refreshes the clock once a minute; SetTimes also runs straight away so the text
                // is filled before the first tick.
                DispatcherTimer dt = new DispatcherTimer() { Interval = new TimeSpan(0,1,0) };
                dt.Tick += new EventHandler(dt_Tick);
                dt.Start();
                SetTimes();
            }
            catch (Exception e) { CLogger.Error(e); }
        }

        void dt_Tick(object sender, EventArgs e)
        {
            SetTimes();
        }

        public void SetTimes()
        {
            try
            {
                // "t" is the culture's short time pattern and "D" its long date pattern, both
                // taken from the LocalizeDictionary culture.
                TimePo.Text = DateTime.Now.ToString("t", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                DatePo.Text = DateTime.Now.ToString("D", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);      
            }
            catch (Exception ex) { CLogger.Error(ex.Message); }
        }

        private void myQueues_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no queues, incoming calls take over the queue area: row 1, spanning two
                // rows, with a slimmer margin.
                if (listQueue.NB_QUEUES < 1)
                {
                    myIncomingCalls.Margin = new Thickness(0.0d, 3.0d, 0.0d, 4.0d);
                    Grid.SetRow(myIncomingCalls, 1);
                    Grid.SetRowSpan(myIncomingCalls, 2);
                }
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }

        public void ShowLastTransfert()
        {
            try
            {
                // Stopping the timer cancels a pending hide, so a panel shown again within the
                // second stays visible.
                dtLastTransfert.Stop();
                // The result panel shrinks to one row to make room for the group box; hiding
                // restores span 2.
                Grid.SetRowSpan(resultPanel, 1);
                groupBoxLastTransfert.Visibility = Visibility.Visible;
            }
            catch (Exception e) { CLogger.Error(e); }
        }

        public void HideLastTransfert()
        {
            try
            {
                // Stop then Start restarts the countdown, so each call pushes the hide back a full
                // second.
                if (dtLastTransfert.IsEnabled)
                {
                    dtLastTransfert.Stop();
                }
                dtLastTransfert.Start();
            }
            catch (Exception e) { CLogger.Error(e); }
        }

        void dtLastTransfert_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping here makes the hide happen once per start.
                if (dtLastTransfert.IsEnabled)
                {
                    dtLastTransfert.Stop();
                }
                groupBoxLastTransfert.Visibility = Visibility.Hidden;
                Grid.SetRowSpan(resultPanel, 2);
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }

        private void close_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the bound LastTransfert data before hiding, unlike the timer path, which
                // keeps it.
                CContextPO.Controllers.RelationCallsController.LastTransfert.Clear();
                groupBoxLastTransfert.Visibility = Visibility.Hidden;
                Grid.SetRowSpan(resultPanel, 2);
            }
            catch (Exception ex) { CLogger.Error(ex); }
        }
    }
}
