/*
 * Resolves UI text keys against the current language definition, either through a binding that
 * re-evaluates when the definition changes or by a one-off lookup in GetText.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Language
{
    [ValueConversion(typeof(UILanguageDefn), typeof(string))]
    internal class UITextLookupConverter : IValueConverter
    {
        private static readonly UITextLookupConverter SharedConverter;

        static UITextLookupConverter()
        {
            SharedConverter = new UITextLookupConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both checks must pass: before any definition is assigned the bound value is null and
            // the result is empty text; an unknown key also gives empty text through GetTextValue.
            if (parameter is string key && value is UILanguageDefn uiLanguageDefn)
                return uiLanguageDefn.GetTextValue(key);

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Binds to the LanguageDefn property rather than to the text, so one change notification
        /// on that property refreshes every localised string at once.
        /// </summary>
        public static Binding CreateBinding(string key)
        {
            var bind = new Binding(nameof(LanguageCommonViewModel.LanguageDefn))
            {
                Source = LanguageCommonViewModel.Current,
                Converter = SharedConverter,
                ConverterParameter = key
            };

            return bind;
        }

        /// <summary>
        /// Reads the definition as it is now, so the caller gets no update on a later language
        /// change.
        /// </summary>
        internal static string GetText(string key)
        {
            var langDefn = LanguageCommonViewModel.Current.LanguageDefn;

            if (langDefn == null || string.IsNullOrEmpty(key)) return "";

            return langDefn.GetTextValue(key);
        }
    }
}
