/*
 * Plays the kiosk's selected promotional media blob through a media service that the view hands
 * over when its control loads. Activation, through IsActive or navigation, reads the display
 * state, loads the prompt strings once and picks the selected blob. Once the control has loaded,
 * the blob's MediaPlayerStatus decides whether to play, resume, pause or stop. Play resolves the
 * blob to a local file, stops the current media and opens the file; the opened event then starts a
 * 100 ms timer whose tick runs PlayCommand. MediaService stays null until the load command runs,
 * so _isUserControlLoaded guards most calls to it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.Views;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Helpers;
using SELDELOR.Genie.Shared.Models;
using Prism.Commands;
using Prism.Regions;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.ViewModels
{
    public class PromotionalViewModel : GenieViewModelBase, IView, INavigationAware
    {
        public const string ViewName = "PromotionalView";

        /// <summary>
        /// Delays playback by 100 ms after the media opens; it stops itself in its tick, so it
        /// fires once for each open.
        /// </summary>
        readonly DispatcherTimer _mediaReadyTimer;
        DelegateCommand<Uri> _openCommand;
        DelegateCommand _playCommand;
        DelegateCommand _stopCommand;
        DelegateCommand _pauseCommand;
        /// <summary>
        /// Set by the first run of the load command and never cleared in this class; Stop, Pause,
        /// PauseCommand and Activated's status switch check it.
        /// </summary>
        bool _isUserControlLoaded;
        bool _isMediaOpening;
        bool _askToReplayMedia;
        bool _isPlayingVideo;
        Uri _blobUri;
        DelegateCommand<IPromotionalService> _userControlOnLoadedCommand;
        DelegateCommand<MediaOpenedEventArgs> _mediaElementOnOpenedCommand;
        DelegateCommand<EventArgs> _mediaElementOnEndedCommand;
        string _xPress;
        string _xFor;
        string _xThisManual;
        string _xNext;
        string _xQuit;
        bool _isActive;
        /// <summary>
        /// The timer is created stopped; only MediaElementOnOpenedCommand starts it.
        /// </summary>
        public PromotionalViewModel(IRegionManager regionManager) : base(regionManager)
        { _mediaReadyTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 100) };
            _mediaReadyTimer.Tick += MediaReadyTick;
        }

        public IPromotionalService MediaService { get; private set; }

        public bool AskToReplayMedia
        {
            get => _askToReplayMedia;
            set => SetProperty(ref _askToReplayMedia, value);
        }

        /// <summary>
        /// Derived value: IsPlayingVideo true with AskToReplayMedia true gives false. Neither
        /// setter raises a change for it, so Play and Activated raise it themselves.
        /// </summary>
        public bool ShowVideoProgress => IsPlayingVideo && !AskToReplayMedia;

        public bool IsVideoPaused { get; set; }

        public bool IsMediaOpening
        {
            get => _isMediaOpening;
            set => SetProperty(ref _isMediaOpening, value);
        }

        public bool IsPlayingVideo
        {
            get => _isPlayingVideo;
            set => SetProperty(ref _isPlayingVideo, value);
        }

        GenieInfoMediaBlobState Blob { get; set; }

        public Uri BlobUri
        {
            get => _blobUri;
            set
            {
                SetProperty(ref _blobUri, value);
            }
        }

        /// <summary>
        /// Only the first load plays; later loads just replace the service. Play runs before the
        /// flag is set, so on the first load the Stop inside Play returns without calling
        /// StopCommand.
        /// </summary>
        public DelegateCommand<IPromotionalService> UserControlOnLoadedCommand => _userControlOnLoadedCommand ??
            (_userControlOnLoadedCommand = new DelegateCommand<IPromotionalService>(ms =>
                {
                    MediaService = ms;
                    if (!_isUserControlLoaded) { Play(); }
                _isUserControlLoaded = true;
            }) );

        /// <summary>
        /// Play follows the media's opening after a short delay on the UI thread.
        /// </summary>
        public DelegateCommand<MediaOpenedEventArgs> MediaElementOnOpenedCommand => _mediaElementOnOpenedCommand ??
            (_mediaElementOnOpenedCommand = new DelegateCommand<MediaOpenedEventArgs>(_ => _mediaReadyTimer.Start()));

        /// <summary>
        /// The end of the media is reported, so the service moves on to the next item or back to
        /// the info view.
        /// </summary>
        public DelegateCommand<EventArgs> MediaElementOnEndedCommand => _mediaElementOnEndedCommand ??
            (_mediaElementOnEndedCommand = new DelegateCommand<EventArgs>(_ =>
            {
                IsPlayingVideo = false;
                SendSmsMediaStatusMessage(MediaStatusType.Ended, BlobUri);
            }));

        /// <summary>
        /// With no blob, a null content type goes to the helper; the result must equal "video"
        /// exactly.
        /// </summary>
        public bool IsVideoBlob => BlobUrlHelper.GetMimeTypeName(Blob?.ContentType) == "video";

        /// <summary>
        /// The Uri argument is ignored and BlobUri is opened; Play passes BlobUri, so the two
        /// agree.
        /// </summary>
        public DelegateCommand<Uri> OpenCommand => _openCommand ??
            (_openCommand = new DelegateCommand<Uri>(_ =>
            {
                IsMediaOpening = true;
                MediaService.Open(BlobUri);
            }));

        /// <summary>
        /// Clearing IsMediaOpening here ends the opening state that OpenCommand set.
        /// </summary>
        public DelegateCommand PlayCommand => _playCommand ??
            (_playCommand = new DelegateCommand(() =>
            {
                IsMediaOpening = false;
                IsPlayingVideo = true;
                MediaService.Play();
            }));

        public DelegateCommand StopCommand => _stopCommand ??
            (_stopCommand = new DelegateCommand(() =>
            {
                MediaService.Stop();
            }));

        public DelegateCommand PauseCommand => _pauseCommand ??
            (_pauseCommand = new DelegateCommand(() =>
            {
                // The service call is guarded, but the flag change and the Paused message happen
                // even before the control has loaded.
                if (_isUserControlLoaded) { MediaService.Pause(); }
                IsPlayingVideo = false;
                SendSmsMediaStatusMessage(MediaStatusType.Paused, this);
            }));

        void MediaReadyTick(object sender, System.EventArgs e)
        {
            _mediaReadyTimer.Stop();
            PlayCommand.Execute();
        }

        void Stop()
        {
            if (!_isUserControlLoaded) { return; }
            StopCommand.Execute();
            BlobUri = null;
            IsPlayingVideo = false;
        }

        /// <summary>
        /// Returns silently when there is no blob, no local path or no file on disk, which leaves
        /// any current media as it is.
        /// </summary>
        void Play()
        {
            if (Blob == null) { return; }
            var localUri = BlobUrlHelper.GetLocalPath(Blob.ContainerName, Blob.BlobName);
            if (string.IsNullOrEmpty(localUri)) { return; }
            if (!File.Exists(localUri)) { return; }
            // Stop clears BlobUri, which is set again on the next line.
            Stop();
            BlobUri = new Uri(localUri);
            OpenCommand.Execute(BlobUri);
            IsPlayingVideo = true;
            // This command takes effect only if the PlayCommand getter has not yet created one.
            // Unlike the getter's version, it plays and reports Playing only once the control is
            // loaded, and it does not touch IsMediaOpening or IsPlayingVideo.
            if (_playCommand == null)
            {
                _playCommand = new DelegateCommand(() =>
                {
                    if (_isUserControlLoaded)
                    {
                        MediaService.Play();
                        SendSmsMediaStatusMessage(MediaStatusType.Playing, this);
                    }
                });
            }
            // Reports the blob Uri as the payload, as the end of the media does; a pause reports
            // this view model.
            SendSmsMediaStatusMessage(MediaStatusType.Playing, BlobUri);
            RaisePropertyChanged(nameof(IsVideoBlob));
            RaisePropertyChanged(nameof(ShowVideoProgress));
        }

        /// <summary>
        /// Unlike PauseCommand alone, this also records IsVideoPaused.
        /// </summary>
        void Pause()
        {
            if (!_isUserControlLoaded) { return; }
            PauseCommand.Execute();
            IsPlayingVideo = false;
            IsVideoPaused = true;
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

        public string XQuit
        {
            get => _xQuit;
            set => SetProperty(ref _xQuit, value);
        }

        #region IView

        public string Name => ViewName;

        public event EventHandler IsActiveChanged;

        public bool Active => IsActive;

        public void Activated()
        {
            GetLogger().Trace("PromotionalView : Activated");
            // Without a display state nothing is set up, not even the prompt strings.
            if (DisplayState == null) { return; }

            // The strings load once, keyed on XPress; if the lookup for "Press" returns null, all
            // five load again on the next activation.
            if (XPress == null)
            {
                XPress = GetTextForExpressionKey("Press");
                XFor = GetTextForExpressionKey("For");
                XThisManual = GetTextForExpressionKey("ThisManual");
                XNext = GetTextForExpressionKey("Next");
                XQuit = GetTextForExpressionKey("Quit");
            }
            base.RequestHandsetDown = DisplayState.Kiosk.RequestHandsetDown;
            // If several blobs are marked selected, the first one wins.
            Blob = DisplayState.Kiosk.GeniePromotionalMedia.FirstOrDefault(m => m.IsSelected);
            if (Blob == null)
            {
                GetLogger().Error("PromotionalViewModel.Activated() - internal error:No selected BLOB.");
                return;
            }

            // The player follows the status of the blob selected in this state. None plays only a
            // blob other than the one open, and Playing resumes a paused player only: the state
            // that reports its own play comes back here too.
            if (_isUserControlLoaded)
            {
                switch (Blob.MediaPlayerStatus)
                {
                    // After a stop, BlobUri is null, so the paths differ and the blob plays,
                    // unless the helper also returns null.
                    case MediaStatusType.None: if (BlobUri?.LocalPath != BlobUrlHelper.GetLocalPath(Blob.ContainerName, Blob.BlobName)) { Play(); } break;
                    // Setting IsPlayingVideo first stops a second Activated with Playing from
                    // calling PlayCommand again.
                    case MediaStatusType.Playing: if (!IsPlayingVideo) { IsPlayingVideo = true; PlayCommand.Execute(); } break;
                    case MediaStatusType.Paused: Pause(); break;
                    case MediaStatusType.Stopped: Stop(); break;
                }
            }

            // For a non-video blob, AskToReplayMedia keeps its previous value.
            if (!IsVideoBlob) { return; }
            AskToReplayMedia = Blob.AskToReplayMedia;
            RaisePropertyChanged(nameof(ShowVideoProgress));
        }

        /// <summary>
        /// The display state is refreshed first, so Activated sees the current selection and
        /// statuses.
        /// </summary>
        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
            Stop();
            StopInformationalMessageTimer();
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Activated or DeActivated runs before the field is stored, so Active still
                // reports the old value while they run; setting the same value again runs them
                // again.
                if (value) Activated();
                else DeActivated();
                _isActive = value;
            }
        }

        #endregion IView

        #region INavigationAware

        /// <summary>
        /// The same instance is reused for every navigation to this view.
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
