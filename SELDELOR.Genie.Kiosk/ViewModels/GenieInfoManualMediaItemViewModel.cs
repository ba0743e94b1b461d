/*
 * Plays the manual video marked IsSelected in the kiosk's manual media, through a media service
 * that the view passes in when its control loads. Activated finds the selected blob and, unless it
 * asks for a replay prompt, calls Play. Play checks the local file, stops any current video and
 * opens the file. The opened event records the duration and starts a 100 ms DispatcherTimer, whose
 * tick runs PlayCommand. Playback starts either from Activated or from the first control load,
 * whichever happens second. Position events update the progress, and the end event sends a
 * VideoPlayStop status with the final position.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.Shared.Helpers;
using SELDELOR.Genie.Kiosk.Views;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Helpers;
using SELDELOR.Genie.Shared.Models;
using Prism.Commands;
using Prism.Regions;
using Unosquare.FFME.Common;


namespace SELDELOR.Genie.Kiosk.ViewModels
{
    public class GenieInfoManualMediaItemViewModel : GenieViewModelBase, IView, INavigationAware
    {
        public const string ViewName = "GenieInfoManualMediaItemView";
        /// <summary>
        /// One-shot 100 ms delay between the media opened event and Play.
        /// </summary>
        private readonly DispatcherTimer _mediaReadyTimer;

        /// <summary>
        /// Copied from the selected blob in Activated. While true, playback is not started
        /// automatically.
        /// </summary>
        private bool _askToReplayMedia;
        private DelegateCommand<Uri> _openCommand;

        private DelegateCommand _playCommand;
        private DelegateCommand _stopCommand;
        private Uri _blobUri;
        /// <summary>
        /// Set on the first control load. Until then MediaService may be unset and Stop does
        /// nothing.
        /// </summary>
        private bool _isUserControlLoaded;
        /// <summary>
        /// True from Open until Play starts or the media fails.
        /// </summary>
        private bool _isMediaOpening;
        private bool _isPlayingVideo;
        private DelegateCommand<IGenieInfoManualMediaService> _userControlOnLoadedCommand;
        private DelegateCommand<MediaOpenedEventArgs> _mediaElementOnOpenedCommand;
        private DelegateCommand<PositionChangedEventArgs> _mediaElementPositionChangedCommand;
        private DelegateCommand<EventArgs> _mediaElementOnEndedCommand;
        private DelegateCommand<MediaFailedEventArgs> _mediaElementOnFailedCommand;
        private double _mediaDurationSeconds;
        private double _mediaPositionSeconds;

        private string _xManualLibrary;
        private string _xPress;
        private string _xReplayVideo;
        private string _xForLibrary;
        private string _xActivating;
        private string _xUnrecognizedKey;

        public GenieInfoManualMediaItemViewModel(IRegionManager regionManager) : base(regionManager)
        {
            _mediaReadyTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, 100)
            };
            _mediaReadyTimer.Tick += MediaReadyTick;
        }


        public bool AskToReplayMedia
        {
            get => _askToReplayMedia;
            set => SetProperty(ref _askToReplayMedia, value);
        }

        /// <summary>
        /// Raised when IsPlayingVideo changes, but not when AskToReplayMedia changes, so Activated
        /// and Play raise it themselves.
        /// </summary>
        public bool ShowVideoProgress => IsPlayingVideo && !AskToReplayMedia;
        
        public bool IsMediaOpening
        {
            get => _isMediaOpening;
            set => SetProperty(ref _isMediaOpening, value);
        }

        public bool IsPlayingVideo
        {
            get => _isPlayingVideo;
            // Prism runs the callback only when the value actually changes.
            set => SetProperty(ref _isPlayingVideo, value, () => RaisePropertyChanged(nameof(ShowVideoProgress)));
        }

        /// <summary>
        /// Set by Activated; null when no manual is selected.
        /// </summary>
        private GenieInfoMediaBlobState Blob { get; set; }

        public Uri BlobUri
        {
            get => _blobUri;
            set => SetProperty(ref _blobUri, value);
        }

        /// <summary>
        /// Computed, so Play raises it after opening new media.
        /// </summary>
        public bool IsVideoBlob => BlobUrlHelper.GetMimeTypeName(Blob?.ContentType) == "video";

        public IGenieInfoManualMediaService MediaService { get; private set; }

        /// <summary>
        /// The view passes its media service in when the control loads; only the first load starts
        /// playback, of a selected video with no replay prompt, later loads just replace the
        /// service reference.
        /// </summary>
        public DelegateCommand<IGenieInfoManualMediaService> UserControlOnLoadedCommand => _userControlOnLoadedCommand ??
                                                                                           (_userControlOnLoadedCommand =
                                                                                               new DelegateCommand<IGenieInfoManualMediaService>(ms =>
                                                                                                   {
                                                                                                       MediaService = ms;

                                                                                                       if (!_isUserControlLoaded && IsVideoBlob && !AskToReplayMedia)
                                                                                                       {
                                                                                                           Play();
                                                                                                       }

                                                                                                       _isUserControlLoaded = true;
                                                                                                   }));

        public DelegateCommand<MediaOpenedEventArgs> MediaElementOnOpenedCommand => _mediaElementOnOpenedCommand ??
                                                                                    (_mediaElementOnOpenedCommand =
                                                                                        new DelegateCommand<MediaOpenedEventArgs>(e =>
                                                                                            {
                                                                                                // Kept so the end handler can report the full
                                                                                                // length.
                                                                                                MediaDurationSeconds = e.Info.Duration.TotalSeconds;
                                                                                                _mediaReadyTimer.Start();
                                                                                            }));

        public DelegateCommand<PositionChangedEventArgs> MediaElementPositionChangedCommand => _mediaElementPositionChangedCommand ??
                                                                                               (_mediaElementPositionChangedCommand =
                                                                                                   new DelegateCommand<PositionChangedEventArgs>(e =>
                                                                                                       {
                                                                                                           // Feeds the progress display while a video plays.
                                                                                                           MediaPositionSeconds = e.Position.TotalSeconds;
                                                                                                       }));

        public DelegateCommand<EventArgs> MediaElementOnEndedCommand => _mediaElementOnEndedCommand ??
                                                                        (_mediaElementOnEndedCommand =
                                                                            new DelegateCommand<EventArgs>(_ =>
                                                                                {
                                                                                    // Snaps the position to the full length, because the
                                                                                    // last position event may come before the true end.
                                                                                    // Example: duration 120.0 and last position 119.8
                                                                                    // report 120.0.
                                                                                    MediaPositionSeconds = MediaDurationSeconds;
                                                                                    IsPlayingVideo = false;
                                                                                    // SendSmsMediaStatusMessage is a base-class helper;
                                                                                    // the stop message carries the position in seconds.
                                                                                    SendSmsMediaStatusMessage(MediaStatusType.VideoPlayStop, MediaPositionSeconds);
                                                                                }));

        public DelegateCommand<MediaFailedEventArgs> MediaElementOnFailedCommand => _mediaElementOnFailedCommand ??
                                                                                    (_mediaElementOnFailedCommand =
                                                                                        new DelegateCommand<MediaFailedEventArgs>(e =>
                                                                                            {
                                                                                                // Shown for 3000 ms and closes itself; the opening
                                                                                                // indicator is cleared.
                                                                                                IsMediaOpening = false;
                                                                                                AutoClosingMessageBox.Show($"GenieInfoManualMediaItemViewModel - Media Failed: {e.ErrorException.GetType()}{Environment.NewLine}{e.ErrorException.Message}",
                                                                                                    "MediaPlayer Error",
                                                                                                    3000, MessageBoxButton.OK, MessageBoxImage.Hand);
                                                                                            }));

        public DelegateCommand<Uri> OpenCommand => _openCommand ??
                                                   (_openCommand =
                                                       new DelegateCommand<Uri>(_ =>
                                                           {
                                                               // Opens the BlobUri property and ignores the
                                                               // argument; Play sets BlobUri just before executing.
                                                               IsMediaOpening = true;
                                                               MediaService.Open(BlobUri);
                                                           }));

        public DelegateCommand PlayCommand =>
            _playCommand ??
            (_playCommand =
                new DelegateCommand(() =>
                    {
                        // IsPlayingVideo is set before the service call, so the progress display
                        // turns on with it.
                        IsMediaOpening = false;
                        IsPlayingVideo = true;
                        MediaService.Play();
                    }));

        public DelegateCommand StopCommand =>
            _stopCommand ??
            (_stopCommand =
                new DelegateCommand(() =>
                    {
                        // MediaService is not null-checked here; Stop only executes this after the
                        // control has loaded.
                        IsPlayingVideo = false;
                        MediaService.Stop();
                    }));

        public double MediaDurationSeconds
        {
            get => _mediaDurationSeconds;
            set => SetProperty(ref _mediaDurationSeconds, value);
        }

        public double MediaPositionSeconds
        {
            get => _mediaPositionSeconds;
            set => SetProperty(ref _mediaPositionSeconds, value);
        }

        private void MediaReadyTick(object sender, EventArgs e)
        {
            // Stopping first keeps the DispatcherTimer from calling Play every 100 ms.
            _mediaReadyTimer.Stop();
            PlayCommand.Execute();
        }


        private void Stop()
        {
            // Without a loaded control there is no media service to stop, so nothing else is
            // cleared either.
            if (!_isUserControlLoaded)
            {
                return;
            }

            StopCommand.Execute();
            BlobUri = null;
            IsPlayingVideo = false;
        }

        private void Play()
        {
            // Reads Blob directly, so callers must have a selected blob.
            var filePath = BlobUrlHelper.GetLocalPath(Blob.ContainerName, Blob.BlobName);

            // A missing path or file ends the attempt silently, with no open and no message.
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            if (!File.Exists(filePath))
            {
                return;
            }
            // Stop clears BlobUri, so it must run before the new URI is set.
            Stop();
            BlobUri = new Uri(filePath);
            OpenCommand.Execute(BlobUri);
            RaisePropertyChanged(nameof(IsVideoBlob));
            RaisePropertyChanged(nameof(ShowVideoProgress));
        }

        public string XManualLibrary
        {
            get => _xManualLibrary;
            set => SetProperty(ref _xManualLibrary, value);
        }

        public string XPress
        {
            get => _xPress;
            set => SetProperty(ref _xPress, value);
        }

        public string XReplayVideo
        {
            get => _xReplayVideo;
            set => SetProperty(ref _xReplayVideo, value);
        }

        public string XForLibrary
        {
            get => _xForLibrary;
            set => SetProperty(ref _xForLibrary, value);
        }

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

        public void Activated()
        {
            if (DisplayState == null)
            {
                return;
            }

            // Stops any video left from a previous selection before the new one is looked up.
            Stop();

            // XUnrecognizedKey is assigned last and serves as the loaded-once flag for the six
            // texts.
            if (XUnrecognizedKey == null)
            {
                XManualLibrary = GetTextForExpressionKey("ManualLibrary");
                XPress = GetTextForExpressionKey("Press");
                XReplayVideo = GetTextForExpressionKey("ReplayVideo");
                XForLibrary = GetTextForExpressionKey("ForLibrary");
                XActivating = GetTextForExpressionKey("Activating");
                XUnrecognizedKey = GetTextForExpressionKey("UnrecognizedKey");
            }

            // The first entry flagged IsSelected is used.
            Blob = DisplayState.Kiosk.GenieManualMedia.FirstOrDefault(b => b.IsSelected);

            if (Blob == null)
            {
                GetLogger()
                    .Error($"{nameof(GenieInfoManualMediaItemViewModel)}.Activated() - internal error:No selected BLOB.");
                return;
            }

            // For a non-video blob nothing plays, and AskToReplayMedia keeps its previous value.
            if (!IsVideoBlob)
            {
                return;
            }

            AskToReplayMedia = Blob.AskToReplayMedia;

            // After Stop, IsPlayingVideo is already false once the control is loaded. In practice,
            // playback starts here when the control is loaded and no replay prompt is wanted.
            if (!AskToReplayMedia && _isUserControlLoaded && !IsPlayingVideo)
            {
                Play();
            }

            // Needed because AskToReplayMedia may have changed without raising ShowVideoProgress.
            RaisePropertyChanged(nameof(ShowVideoProgress));
        }

        /// <summary>
        /// A plain property here; setting it does not trigger activation.
        /// </summary>
        public bool IsActive { get; set; }
        public event EventHandler IsActiveChanged;

        public string Name => ViewName;

        public bool Active => IsActive;

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
            Stop();
            // Disabling the ready timer stops a pending tick from starting playback after leaving
            // the view.
            _mediaReadyTimer.IsEnabled = false;
        }

        /// <summary>
        /// The same instance is reused for every navigation to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ReActivate();
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            DeActivated();
        }
    }
}
