/*
 * Preferences page for the alerter. Its DataContext is the preference controller, set before the
 * XAML is loaded. The position combo box gets one entry per EScreenPosition value. Each entry's
 * display name is looked up in the localized resources, using the enum member's name as the key.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TWS_ContextPO;
using DradeNix;
using WPFLocalizeExtension.Engine;

namespace SOLRIREN.Preference.Alerter
{
	/// <summary>
	/// Logique d'interaction pour AlerterPreferences.xaml
	/// </summary>
	public partial class AlerterPreferences : UserControl
	{
		public AlerterPreferences()
		{
			this.DataContext = CContextPO.Controllers.PreferenceController;
			InitializeComponent();
			List<CScreenPosition> comboboxSource = new List<CScreenPosition>();
			foreach (EScreenPosition screenposition in (EScreenPosition[])Enum.GetValues(typeof(EScreenPosition)))
			{
				comboboxSource.Add(new CScreenPosition { Value = (int)screenposition, Name = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", screenposition.ToString(), LocalizeDictionary.Instance.Culture) });

			}
			MyCombox.ItemsSource = comboboxSource;
		}
	}
	/// <summary>
	/// Combo box item that pairs a localized label with the integer value of a screen position.
	/// </summary>
	public class CScreenPosition
	{
		public string Name { get; set; }
		public int Value { get; set; }

	}
}
