/*
 * Turns a presence status into its icon from the "Images" resource by matching the value's
 * ToString text against six uppercase codes. Unknown text, different casing or a null value gives
 * null. Converting back returns null instead of throwing.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace SOLRIREN.Converters
{
    public class CPresenceTwsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TWS_Style.ResourceImages images = ((TWS_Style.ResourceImages)System.Windows.Application.Current.FindResource("Images"));

            if (value != null)
            {
                // The comparison is exact and case sensitive, so "online" gets no icon.
                if (value.ToString() == "ONLINE")
                {
                    return images.OnLine;
                }
                if (value.ToString() == "OFFLINE")
                {
                    return images.OffLine;
                }
                if (value.ToString() == "BUSY")
                {
                    return images.Busy;
                }
                // Voicemail shares the offline-messaging image instead of having its own.
                if (value.ToString() == "VOICEMAIL")
                {
                    return images.OffLineMessagerie;
                }
                if (value.ToString() == "ABSENT")
                {
                    return images.Absent;
                }
                if (value.ToString() == "MYCURRENTDEVICE")
                {
                    return images.CurrentDevice;
                }
            }
            // Reached for null and for any text outside the six codes.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
