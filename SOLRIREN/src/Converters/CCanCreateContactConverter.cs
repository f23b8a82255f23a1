/*
 * Shows the create-contact element only when the bound value is true and there is either no
 * contacts list manager instance or its modal window is not open; in every other case the element
 * is collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TWS_ContextPO;
using TWS_Models.Utils;
using SOLRIREN.Contacts;

namespace SOLRIREN.Converters
{
	class CCanCreateContactConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((bool)value == true)
			{
				if (ContactsListManager.Instance == null || ContactsListManager.Instance.ModalWindow.isOpen == false)
					return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
