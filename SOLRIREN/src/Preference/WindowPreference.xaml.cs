/*
 * Hosts the preference tabs and hides the Alerter and RC sections for users without those rights.
 * On close it saves the configuration, refreshes contact presence if the general tab's filters
 * changed, and then closes the modal window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TWS_ContextPO;
using TWS_Logger;
using TWS_Models.Launch;

namespace SOLRIREN.Preference
{
    /// <summary>
    ///     Logique d'interaction pour WindowPreference.xaml
    /// </summary>
    public partial class WindowPreference : UserControl
    {
        public WindowPreference()
        {
            InitializeComponent();
            if (!CContextPO.Controllers.Authentication.IsAuthorizedAlerter)
            {
                Alerter.Visibility = Visibility.Collapsed;
            }
            if (!CContextPO.Controllers.PreferenceController.AuthorizeRC)
            {
                RC.Visibility = Visibility.Collapsed;
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saving comes first, so if it throws, the error is logged and the window stays
                // open.
                CConfig.Instance.Save();
                // A changed presence filter (General tab) applies to the contacts at once.
                if (generalPref.IsPresencesFiltersChanged)
                {
                    CContextPO.Controllers.ContactsController.RefreshGlobalPresence();
                }
                MainUserControl.Instance.ModalWindow.Close(true);
            }
            catch (Exception e2)
            {
                CLogger.Error(e2);
            }
        }
    }
}
