using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TWS_ContextPO;
using TWS_Logger;
using TWS_Models;

namespace SOLRIREN.ResultSpace
{
    /// <summary>
    /// The result panel of the console: one tab per contacts list shown, plus the search and
    /// relations tabs, from the tabs controller.
    /// </summary>
    public partial class resultView : UserControl
    {
        public resultView()
        {
            try
            {
                InitializeComponent();
                DataContext = CContextPO.Controllers.TabsController;

                // The saved tabs are restored on the UI dispatcher; the tab list is redrawn once
                // they are in.
                CContextPO.Controllers.TabsController.LoadTabs();
                Dispatcher.BeginInvoke((Action)(() => CContextPO.Controllers.TabsController.RefreshTabsView()), DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Opens a tab on the first contacts list that has none yet.
        /// </summary>
        private void buttonAddTab_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CContextPO.Controllers.TabsController.AddTab(CEnum.ETabType.contact);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
    }
}
