using System;
using System.Globalization;
using System.Windows.Data;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Language
{
    /// <summary>
    /// Converts from a language code to the language display name (or empty string if unknown).
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class LanguageNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-string values give an empty string.
            if (!(value is string queriedCode)) return "";
            // Names exist only for codes registered before LoadLanguageNames last ran. Any other
            // code gives an empty string.
            var name = UILanguageDefn.GetLanguageName(queriedCode);
            return name;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
