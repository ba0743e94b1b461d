using System;
using System.Linq;
using System.Windows;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.Views;
using Prism.Regions;
using System.Windows.Threading;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.Kiosk.Shared;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// Display data for the header of an album item: album name, cover, title, description and
    /// whether it is new.
    /// </summary>
    public class MemoryAlbumMediaItem
    {
        public string AlbumName{ get; set; }
        public string AlbumCoverPhoto { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool IsNew { get; set; }
    }
    /// <summary>
    /// View model for one memory album item; it loads the media viewport into its region and runs
    /// the slideshow timer for image items.
    /// </summary>
    public class MemoryAlbumMediaItemViewModel : ResidentViewModelBase, IView, Prism.IActiveAware
    {
        public const string ViewName = nameof(MemoryAlbumMediaItemView);

        private MemoryAlbumMediaItem _memoryAlbumMediaItem;
        public MemoryAlbumMediaItem MemoryAlbumMediaItem
        {
            get => _memoryAlbumMediaItem;
            set => SetProperty(ref _memoryAlbumMediaItem, value);
        }

        private MemoryAlbumState _selectedAlbum;

        private MemoryAlbumMediaItemState _selectedMediaItem;
        
        private DispatcherTimer _slideShowTimer;
        /// <summary>
        /// Default slideshow interval in seconds; a slideshow album replaces it with the
        /// SlideShowTimerSeconds application resource.
        /// </summary>
        private int _slideShowTimerSeconds = 5;


        public MemoryAlbumMediaItemViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }

        /// <summary>
        /// Initialize view model properties
        /// </summary>
        /// <returns>boolean, true if sanity check return true, else exceptions</returns>
        private bool InitializeViewModelProperties()
        {
            MemoryAlbumMediaItem = null;

            try
            {

                // languages and handset down

                this.RequestHandsetDownText = GetLanguageTextForKey("PutHandsetDown");
                this.RequestHandsetDown = base.DisplayState.Kiosk.RequestHandsetDown;


                // check if there is a memory album object selected in the observable collection

                _selectedAlbum = base.DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected);
                // A missing selection throws, is logged in the catch below and is thrown again, so
                // activation fails instead of showing an empty item.
                if (_selectedAlbum == null)
                    throw new ApplicationException("No memory album is set to selected.");

                if (_selectedAlbum.AlbumMediaItems.Count == 0)
                    throw new ApplicationException("There are no media items in the memory album " + _selectedAlbum.Name);


                // Check if there is a media item in album collection that is selected

                _selectedMediaItem = _selectedAlbum.AlbumMediaItems.FirstOrDefault(a => a.IsSelected);

                if (_selectedMediaItem == null)
                    throw new ApplicationException("No selected media item in the memory album " + _selectedAlbum.Name);


                // insert memory album media item everything we know from the selected media item and the album itself

                this.MemoryAlbumMediaItem = new MemoryAlbumMediaItem
                {
                    AlbumCoverPhoto = _selectedAlbum.CoverPictureBlobName,
                    AlbumName = _selectedAlbum.Name,
                    Title = _selectedMediaItem.Title,
                    Description = _selectedMediaItem.Description,
                    IsNew = _selectedMediaItem.IsNew
                };

                if (_selectedAlbum.IsSlideShow)
                {
                    // slide show timer seconds is <= image only (music and video stop ticking media position time when they end)

                    _slideShowTimerSeconds = int.Parse(Application.Current.Resources["SlideShowTimerSeconds"].ToString());

                    // Only non-media items start the timer here; for video and audio the viewport
                    // sends the slideshow status when playback ends.
                    if (_selectedMediaItem.GenieMediaItem.ContentType != ResidentMediaContentType.Video && _selectedMediaItem.GenieMediaItem.ContentType != ResidentMediaContentType.Audio)
                        return SlideShowTimerStart();
                }

                return this.MemoryAlbumMediaItem != null;

            }
            catch (Exception e)
            {
                GetLogger().Error($"{System.Reflection.MethodBase.GetCurrentMethod()?.Name}: {e.Message}");
                throw;
            }
        }


        /// <summary>
        /// Start the slide show timer in a view model.
        /// On elapsed, it will raise an event that will navigate to the next media item by sms
        /// </summary>
        /// <returns>boolean, true or exceptions</returns>
        private bool SlideShowTimerStart()
        {
            if (_slideShowTimer == null)
            {
                // The interval is fixed when the timer is first created; a later change to
                // _slideShowTimerSeconds does not reach an existing timer.
                _slideShowTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, _slideShowTimerSeconds) };
                _slideShowTimer.Tick += OnSlideShowTimerElapsed;  //Event handler
            }
            else
            {
                // An existing timer is stopped and then started below, which restarts its full
                // interval.
                SlideShowTimerStop();
            }

            _slideShowTimer.Start();

            return _slideShowTimer.IsEnabled;
        }


        /// <summary>
        /// Event handler for when the slide show timer has elapsed.
        /// In this method we pause the slide show timer and send an sms going to the next media item in the album
        /// </summary>
        /// <param name="source">sender of this event</param>
        /// <param name="e">event arguments</param>
        private void OnSlideShowTimerElapsed(Object source, EventArgs e)
        {
            // The timer is stopped first, so only one advance is sent for each interval.
            SlideShowTimerStop();
            SendSmsMediaStatusMessage(MediaStatusType.SlideShowTimerStart, _selectedMediaItem);
        }


        /// <summary>
        /// Stop timer
        /// </summary>
        private void SlideShowTimerStop()
        {
            if (_slideShowTimer != null && _slideShowTimer.IsEnabled)
                _slideShowTimer.Stop();
        }


        #region view handling methods

        public void Activated()
        {
            if (!InitializeViewModelProperties())
                return;

            ActivateMediaViewPortView("ResidentMediaViewerRegion", typeof(MediaItemViewPortView));
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
            SlideShowTimerStop();
            DeActivateMediaViewPortView("ResidentMediaViewerRegion");
        }

        #endregion

        #region iview implementation

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value)
                    Activated();
                else
                    DeActivated();

                _isActive = value;
            }
        }

        public event EventHandler IsActiveChanged
        {
            add {}
            remove{}
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        #endregion
    }
}
