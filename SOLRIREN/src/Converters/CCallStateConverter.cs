/*
 * Picks the font family for a call's state text: "established" maps to the FontBold resource, and
 * any other value, including null, maps to FontGlobal. Lookups go through a new parentless
 * FrameworkElement, so they resolve from application-level resources.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace SOLRIREN.Converters
{
	class CCallStateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			FrameworkElement fe = new FrameworkElement();
			FontFamily fontBold = fe.FindResource("FontBold") as FontFamily;
			if (value != null && value.ToString() == "established")
				return fe.FindResource("FontBold") as FontFamily;
				return fe.FindResource("FontGlobal") as FontFamily;

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
