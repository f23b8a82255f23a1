/*
 * Maps a directory phone type to its icon from the application's "Images" resource, for one-way
 * WPF bindings. A null value gives null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TWS_Constants;
using TWS_Style;

namespace SOLRIREN.Converters
{
    class CDefaultPhoneImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The resource is looked up on every call, before the null check, so even a null value
            // needs the "Images" resource to be present.
            ResourceImages images = ((ResourceImages)System.Windows.Application.Current.FindResource("Images"));

            if (value != null)
            {
                // The boxed value is cast again in each branch and compared in turn against the
                // known phone types.
                if ((EDirectoryPhoneType)value == EDirectoryPhoneType.Assistant)
                {
                    return images.Assistant;
                }
                else if ((EDirectoryPhoneType)value == EDirectoryPhoneType.Mobile)
                {
                    return images.Gsm;
                }
                else if ((EDirectoryPhoneType)value == EDirectoryPhoneType.Home)
                {
                    return images.Home;
                }
                else if ((EDirectoryPhoneType)value == EDirectoryPhoneType.Standard)
                {
                    return images.Standard;
                }
                else
                {
                    // Every phone type not matched above falls back to the office icon.
                    return images.Office;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
