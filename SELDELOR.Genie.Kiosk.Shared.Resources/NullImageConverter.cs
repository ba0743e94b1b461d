using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELDELOR.Genie.Kiosk.Shared.Resources
{
    /// <summary>
    /// Converts a null value to a binding with a value of <see cref="DependencyProperty.UnsetValue"/> when the value is null
    /// </summary>
    public class NullImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue makes the binding use its FallbackValue, or the property default, instead
            // of passing null to the target.
            return value ?? DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Leaves the source unchanged.
            return Binding.DoNothing;
        }
    }
}
