/*
 * Maps a bound integer and a numeric converter parameter to a bool for one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Language
{
    [ValueConversion(typeof(int), typeof(bool))]
    public class FlipSettingConverter : IValueConverter
    {
        private const int BitMask = 7;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing value or parameter reads as false.
            if (parameter == null || value == null) return false;

            int itemVal = (int)value;
            int.TryParse(parameter.ToString(), out var paramVal);

            // Only the parameter is masked: with parameter "13", 13 & 7 = 5, so a value of 5 gives
            // true; an unparsable parameter becomes 0 and matches only a value of 0.
            bool retVal = itemVal == (paramVal & BitMask);
            return retVal;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
