/*
 * Holds the active language definition in a lazily created process-wide instance and exposes its
 * font sizes and direction, with defaults for when nothing is loaded; the language converters bind
 * to it.
 */
using SELDELOR.Genie.Kiosk.Shared.Resources.Language;
using Prism.Mvvm;

namespace SELDELOR.Genie.Kiosk.Shared.Resources
{
    public class LanguageCommonViewModel : BindableBase
    {
        private static LanguageCommonViewModel _current;
        private UILanguageDefn _languageDefn;

        private LanguageCommonViewModel()
        {
            _languageDefn = null;
        }

        public static LanguageCommonViewModel Current => _current ?? (_current = new LanguageCommonViewModel());

        public UILanguageDefn LanguageDefn
        {
            get => _languageDefn;
            set
            {
                // The check is by reference: altering an already assigned definition in place
                // raises nothing, so a new instance has to be assigned for bound text and sizes to
                // refresh.
                if (_languageDefn != value)
                {
                    _languageDefn = value;
                    RaisePropertyChanged(nameof(LanguageDefn));
                    // The font-size and direction properties are computed from the definition, so
                    // their notifications are raised here as well.
                    RaisePropertyChanged(nameof(HeadingFontSize));
                    RaisePropertyChanged(nameof(RegFontSize));
                    RaisePropertyChanged(nameof(MinFontSize));
                    RaisePropertyChanged(nameof(IsRightToLeft));
                }
            }
        }

        /// <summary>
        /// With no definition, sizes fall back to 75, 65 and 45, and direction to left-to-right.
        /// </summary>
        public double HeadingFontSize => _languageDefn?.HeadingFontSize ?? UILanguageDefn.DefaultHeadingFontSize;
        public double RegFontSize => _languageDefn?.RegFontSize ?? UILanguageDefn.DefaultRegFontSize;
        public double MinFontSize => _languageDefn?.MinFontSize ?? UILanguageDefn.DefaultMinFontSize;
        public bool IsRightToLeft => _languageDefn?.IsRightToLeft == true;
    }
}
