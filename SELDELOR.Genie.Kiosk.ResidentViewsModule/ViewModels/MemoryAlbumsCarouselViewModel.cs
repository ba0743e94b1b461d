/*
 * Turns the resident's memory albums into carousel items and keeps the carousel's selection in
 * step with the album marked selected in the display state. The view hands over its carousel
 * control service through UserControlOnLoadedCommand, and rotation is ignored until that happens.
 * Each activation rebuilds MemoryAlbumsDataSource from DisplayState. It then either sets
 * SelectedMemoryAlbum directly or steps the carousel with RotateCommand until the names match.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.ObjectModel;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.Views;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// Flat, display-only copy of a memory album for the carousel; Activated fills it and nothing
    /// here writes back to the source album.
    /// </summary>
    public class MemoryAlbumForCarousel
    {
        public string PictureOnCover { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ContentSummaryDescription { get; set; }
        public bool IsSelected { get; set; }
        public bool HasNew { get; set; }
    }

    public class MemoryAlbumsCarouselViewModel : ResidentViewModelBase, IView, IActiveAware
    {
        /// <summary>
        /// This value must match 1) the class object name
        /// and 2) the registered name of the views in app.xaml.cs
        /// </summary>
        public const string ViewName = "MemoryAlbumsCarouselView";
     
        /// <summary>
        /// True once the view has supplied a non-null carousel service; it gates both RotateCommand
        /// and the rotate loop in Activated.
        /// </summary>
        private bool _isUserControlLoaded;
        private DelegateCommand<IMemoryAlbumCarouselService> _userControlOnLoadedCommand;
        private DelegateCommand _carouselServiceRotateCommand;
        private ObservableCollection<MemoryAlbumForCarousel> _memoryAlbumsDataSource;
        private MemoryAlbumForCarousel _selectedMemoryAlbum;

        public MemoryAlbumsCarouselViewModel(IRegionManager regionManager)
            : base(regionManager)
        {
        }

        public IMemoryAlbumCarouselService MemoryAlbumCarouselService { get; set; }

        private bool _isActive;

        public DelegateCommand<IMemoryAlbumCarouselService> UserControlOnLoadedCommand
        {
            get
            {
                Debug.WriteLine("MemoryAlbumsCarouselViewModel.OnLoadedCommand");

                // The command is created once on first read and cached; the trace line above runs
                // on every read of the property, not on each execution. Passing null clears the
                // loaded flag and the service together.
                return _userControlOnLoadedCommand ?? (_userControlOnLoadedCommand = new DelegateCommand<IMemoryAlbumCarouselService>((svc) =>
                {
                    _isUserControlLoaded = svc != null;
                    MemoryAlbumCarouselService = svc;
                }));
            }
        }

        public DelegateCommand RotateCommand
        {
            get
            {
                Debug.WriteLine("MemoryAlbumsCarouselViewModel.RotateCommand");
                return _carouselServiceRotateCommand ?? (_carouselServiceRotateCommand = new DelegateCommand(() =>
                {
                    // Without a loaded control the command does nothing, so a rotate request made
                    // before the view has loaded is dropped.
                    if (_isUserControlLoaded)
                        // ReSharper disable once PossibleNullReferenceException
                        MemoryAlbumCarouselService.Rotate();
                }));
            }
        }

        public ObservableCollection<MemoryAlbumForCarousel> MemoryAlbumsDataSource
        {
            get { return _memoryAlbumsDataSource; }
            set { SetProperty(ref _memoryAlbumsDataSource, value); }
        }

        public MemoryAlbumForCarousel SelectedMemoryAlbum
        {
            get { return _selectedMemoryAlbum; }
            set { SetProperty(ref _selectedMemoryAlbum, value); }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Activated or DeActivated runs before the new value is stored, so inside them
                // IsActive still reports the previous state; setting true again reruns Activated.
                if (value)
                    Activated();
                else
                    DeActivated();

                _isActive = value;
            }
        }

        /// <summary>
        /// Add and remove discard every handler, so no subscriber to this event is ever called.
        /// </summary>
        public event EventHandler IsActiveChanged
        {
            add { }
            remove { }
        }


        public string Name => ViewName;
        public bool Active => IsActive;

        public void Activated()
        {
            RequestHandsetDownText = GetLanguageTextForKey("PutHandsetDown");
            RequestHandsetDown = DisplayState.Kiosk.RequestHandsetDown;

            MemoryAlbumsDataSource = new ObservableCollection<MemoryAlbumForCarousel>();
            // Albums keep the collection's order and none are filtered out.
            // ContentSummaryDescription counts all media items (an album with 3 items gives "3
            // items"), and HasNew is true if any one item is new.
            MemoryAlbumsDataSource.AddRange(DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.ToList().Select(ma =>
                    new MemoryAlbumForCarousel()
                    {
                        Name = ma.Name,
                        Description = ma.Description,
                        PictureOnCover = ma.CoverPictureBlobName,
                        ContentSummaryDescription = $"{ma.AlbumMediaItems.Count} items",
                        IsSelected = ma.IsSelected,
                        HasNew = ma.AlbumMediaItems.Any(x => x.IsNew)
                    }).ToList());

            var selectedMemoryAlbum = MemoryAlbumsDataSource.FirstOrDefault(m => m.IsSelected);
            // When no album is marked selected, the previous SelectedMemoryAlbum is left as it
            // was.
            if (selectedMemoryAlbum == null)
                return;

            // A PanelOn press, a control that has not loaded, or a first activation with nothing
            // selected sets the selection directly. Otherwise the carousel is stepped with
            // RotateCommand until SelectedMemoryAlbum carries the target's Name. Names are
            // compared, not references, because the data source was just rebuilt with new objects,
            // so the old selection is never the same instance.
            if (DisplayState.LastButtonPressedId == (int) ResidentButtonIndexValue.PanelOn || !_isUserControlLoaded ||
                SelectedMemoryAlbum == null)
                SelectedMemoryAlbum = selectedMemoryAlbum;
            else
                while (SelectedMemoryAlbum.Name != selectedMemoryAlbum.Name)
                    RotateCommand.Execute();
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
