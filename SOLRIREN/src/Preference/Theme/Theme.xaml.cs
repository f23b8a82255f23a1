/*
 * Binds a preferences panel of color pickers and text boxes to settings held by the preference
 * controller. Each control's Loaded handler reads the current value and shows it: for most
 * controls this is a named parameter string, converted to a Color for the pickers, and for the VIP
 * picker it is the Color of an existing brush. The matching change handler writes the new value
 * back through a controller setter, passing colors in string form. Every handler catches any
 * exception and logs it through CLogger, so a missing or unparsable setting leaves the control as
 * it was instead of breaking the view.
 */
using DropDownCustomColorPicker;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TWS_Models;
using TWS_Logger;
using TWS_ContextPO;

namespace SOLRIREN.Preference.Theme
{
    /// <summary>
    /// Logique d'interaction pour Theme.xaml
    /// </summary>
    public partial class Theme : UserControl
    {
        public Theme()
        {
            InitializeComponent();
        }       

        /// <summary>
        /// The string stored under this key must be parseable by ConvertStringToColor; otherwise
        /// the exception is logged and the picker keeps whatever color it already had.
        /// </summary>
        private void cpColorQueue1_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                Color color = CContextPO.Controllers.PreferenceController.GetParameterValue("TimeColorQueueSupervision1").ConvertStringToColor();
                cpColorQueue1.setSelectedColor(color);
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        private void cpColorQueue1_SelectedColorChanged(Color color)
        {
            try {
                CLogger.Info("cpColorQueue1_SelectedColorChanged - Color : " + color.ToString());
                // Color.ToString() gives the #AARRGGBB form, so opaque red is stored as
                // "#FFFF0000", the string the Loaded handler later reads back.
                CContextPO.Controllers.PreferenceController.SetTimeQueueColor1(color.ToString());
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        private void cpColorQueue2_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                Color color = CContextPO.Controllers.PreferenceController.GetParameterValue("TimeColorQueueSupervision2").ConvertStringToColor();
                cpColorQueue2.setSelectedColor(color);
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }       

        private void cpColorQueue2_SelectedColorChanged(Color color)
        {
            try {
                CContextPO.Controllers.PreferenceController.SetTimeQueueColor2(color.ToString());
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// The raw text is forwarded on every change, so partial input is passed to the setter
        /// while the user is still typing; any checking of the value is left to SetTimeQueue1.
        /// </summary>
        private void timeQueue1_TextChanged(object sender, TextChangedEventArgs e)
        {
            try {
                CContextPO.Controllers.PreferenceController.SetTimeQueue1(TimeColorQueueSupervision1.Text);
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        private void timeQueue2_TextChanged(object sender, TextChangedEventArgs e)
        {
            try {
                CContextPO.Controllers.PreferenceController.SetTimeQueue2(TimeColorQueueSupervision2.Text);
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        private void timeQueue1_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                // Assigning Text raises TextChanged when the value differs. If
                // timeQueue1_TextChanged is attached to this box, the loaded value is written
                // straight back through SetTimeQueue1.
                TimeColorQueueSupervision1.Text = CContextPO.Controllers.PreferenceController.GetParameterValue("TimeQueue1");
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        private void timeQueue2_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                TimeColorQueueSupervision2.Text = CContextPO.Controllers.PreferenceController.GetParameterValue("TimeQueue2");
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }        

        /// <summary>
        /// The VIP color is kept on the controller as a brush property rather than as a named
        /// parameter, so only the brush's Color is passed to the picker.
        /// </summary>
        private void cpVip_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                Color color = CContextPO.Controllers.PreferenceController.VipColor.Color;
                cpVip.setSelectedColor(color);
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        private void cpVip_SelectedColorChanged(Color color)
        {
            try {
                // VipColor holds a brush, so the picked Color is wrapped in a new SolidColorBrush,
                // mirroring how cpVip_Loaded reads .Color from it.
                CContextPO.Controllers.PreferenceController.VipColor = new SolidColorBrush(color);
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }        

        /// <summary>
        /// This picker is read from the "DeliveredCallColor" parameter but saved through
        /// SetDeliveredSupervisionColor.
        /// </summary>
        private void cpSupervision_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                Color color = CContextPO.Controllers.PreferenceController.GetParameterValue("DeliveredCallColor").ConvertStringToColor();
                cpSupervision.setSelectedColor(color);
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }

        private void cpSupervision_SelectedColorChanged(Color color)
        {
            try {
                CContextPO.Controllers.PreferenceController.SetDeliveredSupervisionColor(color.ToString());
            } catch (Exception ex) {
                CLogger.Error(ex);
            }
        }
    }
}
