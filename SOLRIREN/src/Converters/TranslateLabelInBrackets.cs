/*
 * Translates labels written as "[key]" by looking the key up in the SOLRIREN resources for the
 * current localization culture. In the result, "{0}" and "{TWS}" are replaced by "TWS". Other
 * labels pass through unchanged, and converting back returns the value as is. Translate is static,
 * so it can also be called outside bindings.
 */
using System;
using System.Windows.Data;
using TWS_Logger;
using WPFLocalizeExtension.Engine;

namespace SOLRIREN.Converters
{
    public class TranslateLabelInBrackets : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // This cast sits outside Translate's try block, so a non-string value throws here
            // instead of being logged.
            return Translate((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public static string Translate(string label)
        {
            try
            {
                if (label.StartsWith("[") && label.EndsWith("]"))
                {
                    // Strips only the outer brackets, for example "[Title]" gives the key "Title".
                    string key = label.Substring(1, (label.Length - 2));
                    var translation = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", key, LocalizeDictionary.Instance.Culture);
                    var adaptedString = translation.Replace("{0}", "TWS");
                    if (!string.IsNullOrWhiteSpace(adaptedString))
                    {
                        // The "{TWS}" replacement runs only when the text is not blank.
                        adaptedString = adaptedString.Replace("{TWS}", "TWS");
                    }
                    return adaptedString;
                }
                return label;
            }
            catch (Exception exc)
            {
                // Any failure in the lookup or replacements is logged, and the untranslated label
                // is shown.
                CLogger.Error(exc);
                return label;
            }
        }
    }
}
