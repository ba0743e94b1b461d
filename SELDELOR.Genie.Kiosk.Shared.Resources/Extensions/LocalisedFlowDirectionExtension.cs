/*
 * Lets XAML set FlowDirection from the current language: each instance wraps a binding to the
 * shared view model's right-to-left flag and hands it to WPF, so layout flips when the language
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using SELDELOR.Genie.Kiosk.Shared.Resources.Language;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Extensions
{
    public class LocalisedFlowDirectionExtension : MarkupExtension
    {
        private readonly Binding _flowDirectionBinding;

        public LocalisedFlowDirectionExtension()
        {
            _flowDirectionBinding = FlowDirectionConverter.CreateBinding();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _flowDirectionBinding.ProvideValue(serviceProvider);
        }
    }
}
