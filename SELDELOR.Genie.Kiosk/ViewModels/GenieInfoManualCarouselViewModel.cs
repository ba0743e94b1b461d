/*
 * Builds a carousel of manuals from the kiosk display state each time the view is activated or
 * navigated to, and loads the localized prompt texts once. The view passes in its carousel service
 * through UserControlOnLoadedCommand. Until that happens, RotateCommand does nothing and Activated
 * assigns the selected manual directly instead of rotating to it. Navigating to the view refreshes
 * the display state and then activates; navigating away stops the informational message timer.
 */
using System.Collections.ObjectModel;
using System.Linq;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.Views;
using SELDELOR.Genie.Shared.Helpers;
using SELDELOR.Genie.Shared.Models;
using Prism.Commands;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels
{
    /// <summary>
    /// Shows the kiosk's manuals in a carousel and rotates it until the selected manual is in
    /// front.
    /// </summary>
    public class GenieInfoManualCarouselViewModel : GenieViewModelBase, IView, INavigationAware
    {
        /// <summary>
        /// Returned as Name, identifying this view to the IView consumer.
        /// </summary>
        public const string ViewName = "GenieInfoManualCarouselView";

        /// <summary>
        /// Localized prompt texts for the view, filled in Activated from expression keys with the
        /// same name minus the X.
        /// </summary>
        string _xActivating;
        string _xUnrecognizedKey;
        string _xPress;
        string _xFor;
        string _xThisManual;
        string _xNext;
        string _xManual;
        string _xQuit;
        /// <summary>
        /// True only while the view has supplied a non-null carousel service; it guards
        /// RotateCommand and the rotation loop in Activated.
        /// </summary>
        bool _isUserControlLoaded;
        ListOfManuals _listOfManuals;
        DelegateCommand<IGenieInfoManualCarouselService> _userControlOnLoadedCommand;
        DelegateCommand _carouselServiceRotateCommand;
        ObservableCollection<GenieInfoManual> _infoManualsDataSource;
        GenieInfoManual _selectedInfoManual;
        bool _isActive;

        public GenieInfoManualCarouselViewModel(IRegionManager regionManager) : base(regionManager) { }

        public string XActivating
        {
            get => _xActivating;
            set => SetProperty(ref _xActivating, value);
        }

        public string XUnrecognizedKey
        {
            get => _xUnrecognizedKey;
            set => SetProperty(ref _xUnrecognizedKey, value);
        }

        public string XPress
        {
            get => _xPress;
            set => SetProperty(ref _xPress, value);
        }

        public string XFor
        {
            get => _xFor;
            set => SetProperty(ref _xFor, value);
        }

        public string XThisManual
        {
            get => _xThisManual;
            set => SetProperty(ref _xThisManual, value);
        }

        public string XNext
        {
            get => _xNext;
            set => SetProperty(ref _xNext, value);
        }

        public string XManual
        {
            get => _xManual;
            set => SetProperty(ref _xManual, value);
        }

        public string XQuit
        {
            get => _xQuit;
            set => SetProperty(ref _xQuit, value);
        }

        /// <summary>
        /// Set only through UserControlOnLoadedCommand, and called by RotateCommand only while
        /// _isUserControlLoaded is true.
        /// </summary>
        public IGenieInfoManualCarouselService GenieInfoManualCarouselService { get; set; }

        public ListOfManuals ManualList
        {
            get => _listOfManuals;
            set => SetProperty(ref _listOfManuals, value);
        }

        /// <summary>
        /// Whether the carousel, filled on activation, holds any manual.
        /// </summary>
        public bool HasManuals => InfoManualsDataSource != null && InfoManualsDataSource.Count > 0;

        /// <summary>
        /// Neither HasManuals nor NoManuals has a backing field, so Activated raises both by hand
        /// after refilling the collection.
        /// </summary>
        public bool NoManuals => !HasManuals;

        /// <summary>
        /// Created on first access and cached, so every read returns the same command instance.
        /// </summary>
        public DelegateCommand<IGenieInfoManualCarouselService> UserControlOnLoadedCommand => _userControlOnLoadedCommand ??
            (_userControlOnLoadedCommand = new DelegateCommand<IGenieInfoManualCarouselService>((svc) =>
                {
                    // A null service marks the control as not loaded, so RotateCommand does
                    // nothing.
                    _isUserControlLoaded = svc != null;
                    GenieInfoManualCarouselService = svc;
                }));

        public DelegateCommand RotateCommand => _carouselServiceRotateCommand ??
            (_carouselServiceRotateCommand = new DelegateCommand(() =>
            {
                if (_isUserControlLoaded) { GenieInfoManualCarouselService.Rotate(); }
            }));

        /// <summary>
        /// Replaced with a new collection on each activation, so bindings see a property change
        /// rather than a stream of item changes.
        /// </summary>
        public ObservableCollection<GenieInfoManual> InfoManualsDataSource
        {
            get => _infoManualsDataSource;
            set => SetProperty(ref _infoManualsDataSource, value);
        }

        /// <summary>
        /// The rotation loop in Activated relies on the carousel updating this after each Rotate
        /// call.
        /// </summary>
        public GenieInfoManual SelectedInfoManual
        {
            get => _selectedInfoManual;
            set => SetProperty(ref _selectedInfoManual, value);
        }

        #region IView

        /// <summary>
        /// Setting true runs Activated and setting false runs DeActivated before the flag is
        /// stored, so during those calls IsActive and Active still return the previous value.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value) Activated();
                else DeActivated();
                _isActive = value;
            }
        }

        public string Name => ViewName;

        public bool Active => IsActive;

        public void Activated()
        {
            // Without a display state there is no kiosk data to read, so the prompts and manuals
            // are left as they were.
            if (DisplayState == null) { return; }

            // XQuit is loaded last, so a null value means the prompts have not yet been loaded.
            if (XQuit == null)
            {
                XActivating = GetTextForExpressionKey("Activating");
                XUnrecognizedKey = GetTextForExpressionKey("UnrecognizedKey");
                XPress = GetTextForExpressionKey("Press");
                XFor = GetTextForExpressionKey("For");
                XThisManual = GetTextForExpressionKey("ThisManual");
                XNext = GetTextForExpressionKey("Next");
                XManual = GetTextForExpressionKey("Manual");
                XQuit = GetTextForExpressionKey("Quit");
            }

            // Rebuilt on each activation from the kiosk data, so any earlier carousel contents are
            // discarded.
            InfoManualsDataSource = new ObservableCollection<GenieInfoManual>();
            // Each media item is copied into a GenieInfoManual. The blob name itself becomes the
            // content Url, and the cover Url is derived from it.
            InfoManualsDataSource.AddRange(DisplayState.Kiosk.GenieManualMedia.ToList().Select(im => new GenieInfoManual
                { Id = im.Id, ContentType = im.ContentType, ContentBlobUrl = im.BlobName, CoverBlobUrl = BlobUrlHelper.ManualCoverUrl(im.BlobName), IsSelected = im.IsSelected }).ToList());
            RaisePropertyChanged(nameof(HasManuals));
            RaisePropertyChanged(nameof(NoManuals));

            // Only the first manual flagged IsSelected counts. For example, with items 1, 2 and 3
            // where 2 and 3 are flagged, item 2 is chosen.
            var sm = InfoManualsDataSource.FirstOrDefault(m => m.IsSelected);

            // When no manual is flagged, SelectedInfoManual keeps whatever value it already had.
            if (sm == null) { return; }
            // When the carousel is live, it rotates until the selected manual is in front; if the
            // carousel never updates SelectedInfoManual, or the Id is missing, this loop never
            // ends. Before the control loads, the manual is simply assigned.
            if (SelectedInfoManual != null && _isUserControlLoaded) { while (SelectedInfoManual.Id != sm.Id) { RotateCommand.Execute(); } }
            else { SelectedInfoManual = sm; }
        }

        /// <summary>
        /// Runs on every navigation to this view, so the carousel always reflects the latest kiosk
        /// data rather than what was loaded earlier.
        /// </summary>
        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
            // Only the message timer is stopped; the carousel position is kept for the next
            // activation.
            StopInformationalMessageTimer();
        }

        #endregion IView

        #region INavigationAware

        /// <summary>
        /// Returning true lets navigation reuse this instance instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ReActivate();
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            DeActivated();
        }

        #endregion
    }
}
