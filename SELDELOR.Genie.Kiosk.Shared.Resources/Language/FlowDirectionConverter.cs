/*
 * Turns the current language's right-to-left flag into a FlowDirection; the one shared converter
 * instance serves every binding that CreateBinding builds.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Language
{
    [ValueConversion(typeof(bool), typeof(FlowDirection))]
    internal class FlowDirectionConverter : IValueConverter
    {
        private static readonly FlowDirectionConverter SharedConverter;

        static FlowDirectionConverter()
        {
            SharedConverter = new FlowDirectionConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return false;

            return (bool)value ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The source is the view model singleton, so every consumer observes the same
        /// IsRightToLeft value, and the notification raised when a new language definition is
        /// assigned re-runs Convert for all of them.
        /// </summary>
        public static Binding CreateBinding()
        {
            var bind = new Binding(nameof(LanguageCommonViewModel.IsRightToLeft))
            {
                Source = LanguageCommonViewModel.Current,
                Converter = SharedConverter
            };
            return bind;
        }
    }
}
