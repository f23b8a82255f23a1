/*
 * General preferences page. The constructor binds the culture list and copies the current
 * preference values into the controls: override rule, presence filters, scale and contact display
 * style. Each event handler writes the user's change back to the preference controller or to
 * CConfig. Each handler logs its own exceptions instead of letting them propagate. Restarting
 * device supervision first asks for approval through a Confirmation popup, and
 * Command_ResetMonitor runs only when OK is chosen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TWS_ContextPO;
using TWS_Logger;
using TWS_Models.Launch;
using TWS_Models.Utils;
using SOLRIREN.Popup;
using WPFLocalizeExtension.Engine;

namespace SOLRIREN.Preference.General
{
	/// <summary>
	/// Logique d'interaction pour General.xaml
	/// </summary>
	public partial class General : UserControl
	{
		Confirmation confirmation;
		/// <summary>
		/// Becomes true after any presence checkbox click and is never reset in this class.
		/// </summary>
		public bool IsPresencesFiltersChanged = false;
		/// <summary>
		/// Culture selection changes are ignored until the combo box's Loaded event, so selections
		/// raised while it is being filled do not call SetCulture.
		/// </summary>
		private bool _isLoadCulture = false;
		public General()
		{
			InitializeComponent();
            cbxCulture.DataContext = CContextPO.Controllers.PreferenceController.Culture.AllCultures;

			initPref();
		}

		/// <summary>
		/// Each setter catches its own errors, so a failure in one still lets the following ones
		/// run.
		/// </summary>
		private void initPref()
		{
			try
			{
				setOverrideRule();
				setPresenceFilter();
				setScale();
				setDisplayCustom();
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		private void setDisplayCustom()
		{
			try
			{
				String value = CContextPO.Controllers.PreferenceController.DisplayContactInCall;
				// The stored value is "1", "2" or empty, as written by RadioButton_Checked.
				// Anything without '1' or '2' selects the no-custom option.
				if (value.Contains('1'))
					customOneLine.IsChecked = true;
				else if (value.Contains('2'))
					customTwoLine.IsChecked = true;
				else
					noCustom.IsChecked = true;
			}
			catch (System.Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		private void setPresenceFilter()
		{
			try
			{
				rbCalendar.IsChecked = CContextPO.Controllers.PreferenceController.IsCalendarPresence;
				rbTWS.IsChecked = CContextPO.Controllers.PreferenceController.IsTWSPresence;
                rbTelephony.IsChecked = CContextPO.Controllers.PreferenceController.IsTelephonyPresence;

			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		private void setOverrideRule()
		{
			try
			{
				// The preference is a nullable bool; only true checks the box, and null or false
				// leaves the XAML default.
				if (CContextPO.Controllers.PreferenceController.IsOverrideRule != null && CContextPO.Controllers.PreferenceController.IsOverrideRule == true)
				{
					chkOverrideRule.IsChecked = true;
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		private void setScale()
		{
			try
			{
				// These are exact double comparisons with the same literals that onScale stores,
				// so a scale outside this set checks no button.
				if (CConfig.Instance.Scale == 0.7)
					scale70.IsChecked = true;
				if (CConfig.Instance.Scale == 0.8)
					scale80.IsChecked = true;
				if (CConfig.Instance.Scale == 0.9)
					scale90.IsChecked = true;
				if (CConfig.Instance.Scale == 1)
					scale100.IsChecked = true;
				if (CConfig.Instance.Scale == 1.1)
					scale110.IsChecked = true;
				if (CConfig.Instance.Scale == 1.2)
					scale120.IsChecked = true;
				if (CConfig.Instance.Scale == 1.3)
					scale130.IsChecked = true;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		private void cbxCulture_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (_isLoadCulture)
				{
					CContextPO.Controllers.PreferenceController.SetCulture((TWS_Models.Culture)((ComboBox)sender).SelectedValue);
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		private void cbxCulture_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				_isLoadCulture = true;

				// A default is chosen only when binding left nothing selected. "en-US" or "en-Us"
				// picks index 1 and any other culture picks index 0. The flag is already set, so
				// this selection also reaches SetCulture.
				if (cbxCulture.SelectedIndex == -1)
				{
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
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		private void chkOverrideRule_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				CContextPO.Controllers.PreferenceController.IsOverrideRule = ((CheckBox)sender).IsChecked;
			}
			catch (Exception ex)
			{

				CLogger.Error(ex);
			}
		}

		private void rbTWS_Click_1(object sender, RoutedEventArgs e)
		{
			try
			{
				IsPresencesFiltersChanged = true;
				// One handler serves all three presence checkboxes and tells them apart by control
				// name.
				if (sender != null)
				{
					CheckBox checkBox = (CheckBox)sender;
					if (checkBox != null)
					{
						if (checkBox.Name == "rbTWS")
							CContextPO.Controllers.PreferenceController.IsTWSPresence = checkBox.IsChecked;
						if (checkBox.Name == "rbTelephony")
							CContextPO.Controllers.PreferenceController.IsTelephonyPresence = checkBox.IsChecked;
						if (checkBox.Name == "rbCalendar")
							CContextPO.Controllers.PreferenceController.IsCalendarPresence = checkBox.IsChecked;
					}
				}
			}
			catch (Exception ex)
			{

				CLogger.Error(ex);
			}
		}

		private void onScale(object sender, RoutedEventArgs e)
		{
			try
			{
				// The clicked control's text is mapped to a scale, so "110%" stores 1.1. Text
				// outside the seven listed values leaves the scale unchanged.
				if (((ContentControl)sender).Content.ToString() == "70%")
					CContextPO.Controllers.PreferenceController.Scale = 0.7;
				if (((ContentControl)sender).Content.ToString() == "80%")
					CContextPO.Controllers.PreferenceController.Scale = 0.8;
				if (((ContentControl)sender).Content.ToString() == "90%")
					CContextPO.Controllers.PreferenceController.Scale = 0.9;
				if (((ContentControl)sender).Content.ToString() == "100%")
					CContextPO.Controllers.PreferenceController.Scale = 1;
				if (((ContentControl)sender).Content.ToString() == "110%")
					CContextPO.Controllers.PreferenceController.Scale = 1.1;
				if (((ContentControl)sender).Content.ToString() == "120%")
					CContextPO.Controllers.PreferenceController.Scale = 1.2;
				if (((ContentControl)sender).Content.ToString() == "130%")
					CContextPO.Controllers.PreferenceController.Scale = 1.3;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		private void buttonRestartSupervision_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string title = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "Maintenance", LocalizeDictionary.Instance.Culture);
				string message = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "RestartDeviceSupervision", LocalizeDictionary.Instance.Culture);
				// A new popup is built on each click. It is kept in a field so the handler can
				// unsubscribe from it.
				confirmation = new Popup.Confirmation(title, message);
				confirmation.ParentElement = MainUserControl.Instance.LayoutRoot;
				confirmation.OnConfirmEvent += new EventHandler<TWS_Models.Utils.ConfirmationEventArgs>(confirmation_OnConfirmEvent);
				confirmation.Show();
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}
		private void confirmation_OnConfirmEvent(object sender, ConfirmationEventArgs e)
		{
			try
			{
				// Unsubscribing first means the handler runs only once for each popup, whichever
				// button is pressed.
				confirmation.OnConfirmEvent -= confirmation_OnConfirmEvent;
				if (e.IsOk)
					CContextPO.Controllers.PreferenceController.Command_ResetMonitor.Execute(null);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		

		private void checkBoxLogin_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The value is read from the authentication controller rather than from the
				// checkbox, then saved to the configuration.
				CConfig.Instance.IsAutoConnect = CContextPO.Controllers.Authentication.IsAutoConnect;
				CConfig.Instance.Save();

			}
			catch (Exception ex)
			{

				CLogger.Error(ex);
			}
		}

		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				RadioButton rb = sender as RadioButton;

				String type = String.Empty;
				// Any other radio button, such as noCustom, sends an empty string, which
				// setDisplayCustom later reads back as no custom display.
				switch (rb.Name)
				{
					case "customOneLine":
						type = "1";
						break;
					case "customTwoLine":
						type = "2";
						break;
					default:
						break;
				}

				CContextPO.Controllers.PreferenceController.SetCustomDisplay(type);
			}
			catch (System.Exception ex)
			{

				CLogger.Error(ex);
			}
		}


	}
}
