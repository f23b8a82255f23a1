/*
 * Backs the preferences panel. At construction it binds the culture list and copies the stored
 * override rule, presence filters and display scale into their controls. Loaded handlers fill the
 * color pickers, queue time boxes and culture box as each control appears. Change handlers then
 * write each edit straight to CContextPO.Controllers.PreferenceController, and the scale and
 * presence settings each share one dispatching handler. A changed presence filter is remembered in
 * _isPresencesFiltersChanged, so closing the panel refreshes contact presence once instead of on
 * every click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DropDownCustomColorPicker;
using TWS_ContextPO;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Launch;

namespace SOLRIREN.Preference
{
    /// <summary>
    ///     Logique d'interaction pour Preference.xaml
    /// </summary>
    public partial class Preference : UserControl
    {
        /// <summary>
        /// Set by any presence checkbox click and cleared on close; it decides whether closing
        /// triggers a global presence refresh.
        /// </summary>
        private bool _isPresencesFiltersChanged;
        /// <summary>
        /// Stays false until the culture box has loaded, so selection changes raised while its
        /// items are first bound are not written back as a culture choice.
        /// </summary>
        private bool _isLoadCulture = false;

        public Preference()
        {
            CLogger.Info("Preference Contsructor ");
            // Named controls exist only after InitializeComponent, so the culture binding and
            // initPref must come after it.
            InitializeComponent();
            CLogger.Info("Preference Contsructor -> InitializeComponent");
            cbxCulture.DataContext = CContextPO.Controllers.PreferenceController.Culture.AllCultures;
            CLogger.Info("Preference Contsructor -> ComboBoxCulture -> nb culture : " + cbxCulture.DataContext);
            initPref();

        }

        /// <summary>
        /// Fills only the controls that need no Loaded event of their own; colors, queue times and
        /// culture are filled by the Loaded handlers further down.
        /// </summary>
        private void initPref()
        {
            setOverrideRule();
            setPresenceFilter();
            setDisplayContactInQueue();
            setScale();
        }

        private void setScale()
        {
            try
            {
                // Only the seven exact factors from 0.7 to 1.3 select a radio button, and any
                // other stored scale leaves all of them unchecked. The value is read from
                // CConfig.Instance, while onScale writes through PreferenceController.Scale.
                if (CConfig.Instance.Scale == 0.7)
                {
                    scale70.IsChecked = true;
                }
                if (CConfig.Instance.Scale == 0.8)
                {
                    scale80.IsChecked = true;
                }
                if (CConfig.Instance.Scale == 0.9)
                {
                    scale90.IsChecked = true;
                }
                if (CConfig.Instance.Scale == 1)
                {
                    scale100.IsChecked = true;
                }
                if (CConfig.Instance.Scale == 1.1)
                {
                    scale110.IsChecked = true;
                }
                if (CConfig.Instance.Scale == 1.2)
                {
                    scale120.IsChecked = true;
                }
                if (CConfig.Instance.Scale == 1.3)
                {
                    scale130.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void setPresenceFilter()
        {
            // Each filter flag is copied directly onto its checkbox, and rbTWS_Click_1 writes the
            // clicked one back.
            rbCalendar.IsChecked = CContextPO.Controllers.PreferenceController.IsCalendarPresence;
            rbTWS.IsChecked = CContextPO.Controllers.PreferenceController.IsTWSPresence;
            rbTelephony.IsChecked = CContextPO.Controllers.PreferenceController.IsTelephonyPresence;

        }

        private void setDisplayContactInQueue()
        {
        }

      
        private void setOverrideRule()
        {
            var overrideRule = CContextPO.Controllers.PreferenceController.IsOverrideRule;
            // IsOverrideRule is nullable; only an explicit true checks the box, while false or
            // null leave the state set in XAML.
            if (overrideRule != null && overrideRule == true)
            {
                chkOverrideRule.IsChecked = true;
            }

        }
   
        private void selectCulture()
        {
          
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes only if a presence checkbox was clicked since the panel last closed, then
            // resets the flag so the next opening starts clean.
            if (_isPresencesFiltersChanged)
            {
                CContextPO.Controllers.ContactsController.RefreshGlobalPresence();
            }
            MainUserControl.Instance.ModalWindow.Close(true);
            _isPresencesFiltersChanged = false;
        }

        private void cpSupervision_Loaded(object sender, RoutedEventArgs e)
        {

            // The stored value is a color string under the key DeliveredCallColor, which CUtils
            // turns into a Color for the picker.
            var color = CUtils.ConvertStringToColor(CContextPO.Controllers.PreferenceController.GetParameterValue("DeliveredCallColor"));
            cpSupervision.setSelectedColor(color);
        }

        private void cpSupervision_SelectedColorChanged(System.Windows.Media.Color color)
        {
            // Saves the picked color as its text form, which for a WPF Color is #AARRGGBB.
            CContextPO.Controllers.PreferenceController.SetDeliveredSupervisionColor(color.ToString());
        }

        private void cpColorQueue1_Loaded(object sender, RoutedEventArgs e)
        {

            // Follows the same pattern as the supervision picker under the key
            // TimeColorQueueSupervision1; the second queue picker uses TimeColorQueueSupervision2.
            var color = CUtils.ConvertStringToColor(CContextPO.Controllers.PreferenceController.GetParameterValue("TimeColorQueueSupervision1"));
            cpColorQueue1.setSelectedColor(color);
        }

        private void cpColorQueue1_SelectedColorChanged(System.Windows.Media.Color color)
        {
            CLogger.Info("cpColorQueue1_SelectedColorChanged - Color : " + color.ToString());
            CContextPO.Controllers.PreferenceController.SetTimeQueueColor1(color.ToString());
        }

        private void cpColorQueue2_Loaded(object sender, RoutedEventArgs e)
        {
            var color = CUtils.ConvertStringToColor(CContextPO.Controllers.PreferenceController.GetParameterValue("TimeColorQueueSupervision2"));
            cpColorQueue2.setSelectedColor(color);
        }

        private void cpColorQueue2_SelectedColorChanged(System.Windows.Media.Color color)
        {
            CContextPO.Controllers.PreferenceController.SetTimeQueueColor2(color.ToString());
        }

        private void timeQueue1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke passes the raw text on with no parsing here, so partial or
            // non-numeric entries reach the controller exactly as typed.
            CContextPO.Controllers.PreferenceController.SetTimeQueue1(TimeColorQueueSupervision1.Text);
        }

        private void timeQueue2_TextChanged(object sender, TextChangedEventArgs e)
        {
            CContextPO.Controllers.PreferenceController.SetTimeQueue2(TimeColorQueueSupervision2.Text);
        }

        private void timeQueue1_Loaded(object sender, RoutedEventArgs e)
        {

            // When the loaded text differs from the current text, assigning it raises TextChanged,
            // which writes the same value straight back through SetTimeQueue1.
            TimeColorQueueSupervision1.Text = CContextPO.Controllers.PreferenceController.GetParameterValue("TimeQueue1");
        }

        private void timeQueue2_Loaded(object sender, RoutedEventArgs e)
        {

            TimeColorQueueSupervision2.Text = CContextPO.Controllers.PreferenceController.GetParameterValue("TimeQueue2");
        }

        private void cbxCulture_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
            // Ignores selection changes until cbxCulture_Loaded has run. SelectedValue is cast to
            // Culture, so the bound items must be Culture objects.
            if (_isLoadCulture)
                CContextPO.Controllers.PreferenceController.SetCulture((Culture)((ComboBox)sender).SelectedValue);
        }

        private void cbxCulture_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is raised before the default index is set, so the fallback selection below
            // is itself saved through SetCulture.
            _isLoadCulture = true;
            if (cbxCulture.SelectedIndex == -1)
            {
                // With nothing selected, index 1 is taken for an English profile culture in either
                // spelling and index 0 for anything else, so the order of AllCultures decides
                // which culture each index means. For example, a profile culture of fr-FR selects
                // item 0.
                if (TWS_Models.CDataUtils.UserProfile.User.UserInfos.Culture == "en-US" || TWS_Models.CDataUtils.UserProfile.User.UserInfos.Culture == "en-Us")
                {
                    cbxCulture.SelectedIndex = 1;
                }
                else
                {
                    cbxCulture.SelectedIndex = 0;
                }
                
            }
        }

        private void chkOverrideRule_Checked_1(object sender, RoutedEventArgs e)
        {
            // Writes the nullable IsChecked as is, so the controller receives the checkbox's exact
            // tri-state value.
            CContextPO.Controllers.PreferenceController.IsOverrideRule = ((CheckBox)sender).IsChecked;
        }

        private void rbLF_Checked_1(object sender, RoutedEventArgs e)
        {
            
        }

        private void rbLFN_Checked_1(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Shared by the scale radio buttons: the button's displayed label selects the factor, so
        /// content 110% stores 1.1. A label outside the seven listed stores nothing, and changing
        /// the labels in XAML changes this mapping.
        /// </summary>
        private void onScale(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((ContentControl)sender).Content.ToString() == "70%")
                {
                    CContextPO.Controllers.PreferenceController.Scale = 0.7;
                }
                if (((ContentControl)sender).Content.ToString() == "80%")
                {
                    CContextPO.Controllers.PreferenceController.Scale = 0.8;
                }
                if (((ContentControl)sender).Content.ToString() == "90%")
                {
                    CContextPO.Controllers.PreferenceController.Scale = 0.9;
                }
                if (((ContentControl)sender).Content.ToString() == "100%")
                {
                    CContextPO.Controllers.PreferenceController.Scale = 1;
                }
                if (((ContentControl)sender).Content.ToString() == "110%")
                {
                    CContextPO.Controllers.PreferenceController.Scale = 1.1;
                }
                if (((ContentControl)sender).Content.ToString() == "120%")
                {
                    CContextPO.Controllers.PreferenceController.Scale = 1.2;
                }
                if (((ContentControl)sender).Content.ToString() == "130%")
                {
                    CContextPO.Controllers.PreferenceController.Scale = 1.3;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void rbTWS_Click_1(object sender, RoutedEventArgs e)
        {
            // Set on every click, even if the value ends up unchanged, so closing refreshes
            // presence after any click.
            _isPresencesFiltersChanged = true;
            if (sender != null)
            {
                // One handler serves all three presence checkboxes, and the control's Name picks
                // which controller flag receives its IsChecked.
                var checkBox = (CheckBox)sender;
                if (checkBox != null)
                {
                    if (checkBox.Name == "rbTWS")
                    {
                        CContextPO.Controllers.PreferenceController.IsTWSPresence = checkBox.IsChecked;
                    }
                    if (checkBox.Name == "rbTelephony")
                    {
                        CContextPO.Controllers.PreferenceController.IsTelephonyPresence = checkBox.IsChecked;
                    }
                    if (checkBox.Name == "rbCalendar")
                    {
                        CContextPO.Controllers.PreferenceController.IsCalendarPresence = checkBox.IsChecked;
                    }
                }
            }
        }

      

        private void onHeldEffect(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender's Name becomes the stored held effect, so the control names in XAML
                // are the values that get saved.
                CContextPO.Controllers.PreferenceController.HeldEffect = ((ContentControl)sender).Name;
            }
            catch (Exception e2)
            {
                CLogger.Error(e2);
            }
        }

          private void cpVip_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // VipColor is held as a SolidColorBrush; its Color seeds the picker, and each
                // change replaces it with a new brush.
                var color = CContextPO.Controllers.PreferenceController.VipColor.Color;
                this.cpVip.setSelectedColor(color);
            }
            catch (Exception e2)
            {
                CLogger.Error(e2);
            }
           
        }

          private void cpVip_SelectedColorChanged(System.Windows.Media.Color color)
        {
            try
            {
                CContextPO.Controllers.PreferenceController.VipColor = new System.Windows.Media.SolidColorBrush(color);
            }
            catch (Exception e)
            {
                CLogger.Error(e);
            }
            
        }

       
    }
}
