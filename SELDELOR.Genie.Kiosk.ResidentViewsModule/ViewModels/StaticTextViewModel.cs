/*
 * Picks the static text the view shows from the resident's part of the display state. The text
 * viewer's list of text types and its current index choose one entry. That entry's static text
 * type is mapped to a template, and its flag decides whether a greeting with the resident's name
 * appears. Activation through IsActive or ReActivate copies these into bindable properties.
 * Deactivation changes nothing, so the last text stays set.
 */
using System;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.Shared.Resources.Themes;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// Shows the static text that the state's text viewer has reached, optionally after a
    /// greeting with the resident's name.
    /// </summary>
    public class StaticTextViewModel : ResidentViewModelBase, IView, IActiveAware
    {
        public const string ViewName = "StaticTextView";
        private StaticTextTemplateType _staticTextTemplate;
        private bool _showHiResidentName;
        private string _residentName;
        private bool _isActive;

        public StaticTextViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }

        public StaticTextTemplateType StaticTextTemplate
        {
            get => _staticTextTemplate;
            set => SetProperty(ref _staticTextTemplate, value);
        }

        public bool ShowHiResidentName
        {
            get => _showHiResidentName;
            set => SetProperty(ref _showHiResidentName, value);
        }

        public string ResidentName
        {
            get => _residentName;
            set => SetProperty(ref _residentName, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Activated runs before _isActive is stored, so while it runs, IsActive and Active
                // still report the previous value.
                if (value)
                    Activated();
                else
                    DeActivated();

                _isActive = value;
            }
        }

        /// <summary>
        /// Subscriptions are discarded; this view model never raises activity changes.
        /// </summary>
        public event EventHandler IsActiveChanged
        {
            add { }
            remove { }
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        /// <summary>
        /// The text template each static text of the state machine is shown with.
        /// </summary>
        private static StaticTextTemplateType TemplateFor(StaticTextType staticText) => staticText switch
        {
            StaticTextType.WarmWelcome => StaticTextTemplateType.ResidentChoosesWhatToDo,
            StaticTextType.ThatIsTheLastMemoryAlbum => StaticTextTemplateType.EndOfYourMemoryAlbums,
            StaticTextType.NoMemoryAlbumsChooseAnother => StaticTextTemplateType.NoMemoryAlbums,
            StaticTextType.NoNewAlbumMedia => StaticTextTemplateType.EndOfAllNewStuff,
            StaticTextType.NewMemoryAlbumItems => StaticTextTemplateType.YouHaveSelectedMemoryAlbums,
            _ => StaticTextTemplateType.NothingToDo
        };

        public void Activated()
        {
            var viewer = DisplayState?.Resident?.StaticTextViewer;
            // An index outside 0 to Count-1 returns early instead of throwing. For example, with
            // three text types, a CurrentIndex of 3 or -1 leaves the previous template, name and
            // greeting flag in place. A missing viewer is handled the same way.
            if (viewer == null || viewer.CurrentIndex < 0 || viewer.CurrentIndex >= viewer.TextTypes.Count)
                return;

            var text = viewer.TextTypes[viewer.CurrentIndex];
            // Resident is known to be non-null here, because the viewer was read through it.
            ResidentName = DisplayState.Resident.Name;
            ShowHiResidentName = text.ShowHiResidentName;
            // Any static text type without its own arm in TemplateFor falls back to NothingToDo.
            // For example, NewMemoryAlbumItems gives YouHaveSelectedMemoryAlbums.
            StaticTextTemplate = TemplateFor(text.StaticText);
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
        }
    }
}
