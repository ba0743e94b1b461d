/*
 * Supplies localised text in XAML: each instance holds a binding to the current language
 * definition, and the text key travels as the converter parameter, so the target refreshes
 * whenever a new definition is assigned.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;
using SELDELOR.Genie.Kiosk.Shared.Resources.Language;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Extensions
{
    public class LocalisedTextExtension : MarkupExtension
    {
        private readonly Binding _lookupBinding;

        public LocalisedTextExtension()
        {
            _lookupBinding = UITextLookupConverter.CreateBinding("");
        }

        [DefaultValue("en")]
        public string Key
        {
            get => (string)_lookupBinding.ConverterParameter; 
            // The key is stored on the binding itself, so it has to be set before ProvideValue
            // builds the expression.
            set => _lookupBinding.ConverterParameter = value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _lookupBinding.ProvideValue(serviceProvider);
        }
    }
}
