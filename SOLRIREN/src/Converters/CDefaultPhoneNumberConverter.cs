/*
 * Picks the phone number to display for a contact, trying four sources in order. It uses the
 * contact's DefaultPhone text if set. Otherwise it takes the first PhonesExt entry flagged
 * IsDefault, then the first entry whose key starts with "work" in any casing, then the first
 * entry. A value that is not a CContactExt, or a contact with none of these, converts to null.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using TWS_Models.Contact;

namespace SOLRIREN.Converters
{
    class CDefaultPhoneNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is CContactExt)
                {
                    // An empty DefaultPhone counts as unset and sends the lookup on to the phone
                    // list.
                    if (!string.IsNullOrEmpty(((CContactExt)value).DefaultPhone))
                    {
                        return ((CContactExt)value).DefaultPhone;
                    }
                    else
                    {
                        if (((CContactExt)value).PhonesExt != null)
                        {
                            // Each FirstOrDefault search runs twice, once to test for a match and
                            // once to read its Value.
                            if (((CContactExt)value).PhonesExt.FirstOrDefault(u => u.IsDefault == true) != null)
                            {
                                return ((CContactExt)value).PhonesExt.FirstOrDefault(u => u.IsDefault == true).Value;
                            }
                            else if (((CContactExt)value).PhonesExt.FirstOrDefault(u => u.Key.ToLower().StartsWith("work")) != null)
                            {
                                return ((CContactExt)value).PhonesExt.FirstOrDefault(u => u.Key.ToLower().StartsWith("work")).Value;
                            }
                            else if (((CContactExt)value).PhonesExt.Count > 0 && ((CContactExt)value).PhonesExt[0] != null)
                            {
                                return ((CContactExt)value).PhonesExt[0].Value;
                            }
                        }
                    }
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
