/*
 * Chooses a localized tooltip for a contact list's sharing state: public and owned, public, or not
 * public. The text comes from the "resources" dictionary of "SOLRIREN" through
 * WPFLocalizeExtension, using the dictionary's current culture instead of the binding's culture
 * argument. A null value is treated like a non-public list.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace SOLRIREN.Converters
{
    class CTooltipListStatus : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value must be a CContactsListBindable, or this cast throws.
                if (((TWS_Models.CContactsListBindable)value).IsPublic)
                {
                    // Ownership is checked only for public lists, so a private list shows the same
                    // text whoever owns it.
                    if (((TWS_Models.CContactsListBindable)value).IsOwner)
                    {
                        
                        return WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "ListPublicOwner", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                    }
                    else
                    {
                        return WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "ListPublic", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                    }
                }
                else
                {
                    return WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "ListNoPublic", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
                }
            }
            else
            {
                // Null shares the "ListNoPublic" text with private lists, so the tooltip is never
                // empty on a null binding.
                return WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "ListNoPublic", WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
