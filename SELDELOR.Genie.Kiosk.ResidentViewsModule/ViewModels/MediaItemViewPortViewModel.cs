/*
 * Shows the resident's selected message media or memory album item in a viewport. It reads the
 * item from the shared DisplayState, shows images through a local blob path, and plays video or
 * audio through an IGenieMediaViewerService that the view hands over with its loaded command.
 * Playback is delayed: the media is opened, a one-second DispatcherTimer counts down
 * StreamMediaCountDownLength ticks, and the last tick runs PlayCommand. Activation reads the
 * status recorded for the item and either re-runs the matching command or re-initialises and
 * restarts the countdown; deactivation stops playback and the timer. Most visibility flags are
 * computed, so each change that affects them re-raises them by hand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.Views;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Helpers;
using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.Kiosk.Shared;
using Prism.Commands;
using Prism.Regions;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// Prism activates the view model by setting IsActive, and the setter routes to the IView
    /// methods Activated and DeActivated.
    /// </summary>
    public class MediaItemViewPortViewModel : ResidentViewModelBase, IView, Prism.IActiveAware
    {
        /// <summary>
        /// Returned by Name, so the view is identified by its view type's name.
        /// </summary>
        public const string ViewName = nameof(MediaItemViewPortView);

        #region view model properties

        /// <summary>
        /// Stays null until Initialize finds a selected item; while null every MediaType flag reads
        /// false.
        /// </summary>
        private GenieMediaItemState _mediaItem;

        /// <summary>
        /// Setting this raises only MediaItem itself; the MediaType flags computed from it are
        /// raised at the end of Initialize.
        /// </summary>
        public GenieMediaItemState MediaItem
        {
            get => _mediaItem;
            set => SetProperty(ref _mediaItem, value);
        }


        /// <summary>
        /// <para>media type is text?</para>
        /// </summary>
        public bool MediaTypeText => MediaItem?.ContentType == ResidentMediaContentType.Text;

        /// <summary>
        /// <para>media type is image?</para>
        /// </summary>
        public bool MediaTypeImage => MediaItem?.ContentType == ResidentMediaContentType.Image;

        /// <summary>
        /// <para>media type is video?</para>
        /// </summary>
        public bool MediaTypeVideo => MediaItem?.ContentType == ResidentMediaContentType.Video;

        /// <summary>
        /// <para>media type is audio?</para>
        /// </summary>
        public bool MediaTypeAudio => MediaItem?.ContentType == ResidentMediaContentType.Audio;


        /// <summary>
        /// Set only for image items in Initialize; every other content type leaves it null.
        /// </summary>
        private Uri _imageUri;

        public Uri ImageUri
        {
            get => _imageUri;
            set => SetProperty(ref _imageUri, value);
        }

        /// <summary>
        /// progress bar shall not be visible when media status is ended or when asked to replay;
        /// an album item has its own status, a message the viewer's
        /// </summary>
        public bool ProgressBarVisible =>
            (DisplayState.State == DisplayStateType.ResidentMemoryAlbumMedia
                ? DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected)?.AlbumMediaItems.FirstOrDefault(i => i.IsSelected)?.MediaPlayerStatus
                : DisplayState.Resident.MessageViewer.SelectedMessageMediaStatus) != MediaStatusType.Ended && !AskToReplayMedia;

        /// <summary>
        /// Progress rows need the countdown finished and playback running; for example, audio with
        /// two countdown seconds left has CountdownTimerIsNotActive false and stays hidden.
        /// </summary>
        public bool ShowAudioProgress => MediaTypeAudio && CountdownTimerIsNotActive && IsMediaPlaying && !AskToReplayMedia;
        public bool ShowVideoProgress => MediaTypeVideo && CountdownTimerIsNotActive && IsMediaPlaying && !AskToReplayMedia;

        /// <summary>
        /// Only video shows a countdown; during an audio countdown nothing media-related is shown,
        /// because ShowMediaElement is also false.
        /// </summary>
        public bool ShowVideoCountdownTimer => MediaTypeVideo && CountdownTimerIsActive && !AskToReplayMedia;

        /// <summary>
        /// The media element is kept hidden while the countdown runs, even though the media has
        /// already been opened.
        /// </summary>
        public bool ShowMediaElement => (MediaTypeVideo || MediaTypeAudio) && CountdownTimerIsNotActive;

        /// <summary>
        /// Returned as a colour name string: video gets a white backing, audio a transparent one.
        /// </summary>
        public string AskToReplayBackground => MediaTypeVideo ? "White" : "Transparent";

        /// <summary>
        /// Any item that is not video gets the audio replay text, including text and image items.
        /// </summary>
        public string AskToReplayText => MediaTypeVideo ? GetLanguageTextForKey("ReplayVideo") : GetLanguageTextForKey("ReplayAudio");

        /// <summary>
        /// Starts at StreamMediaCountDownLength and is decremented once per timer tick until it
        /// reaches zero.
        /// </summary>
        private int _countdownTimerSecondsCounter;

        public int CountdownTimerSecondsCounter
        {
            get => _countdownTimerSecondsCounter;
            set => SetProperty(ref _countdownTimerSecondsCounter, value);
        }

        private bool _isIsMediaPlaying;

        public bool IsMediaPlaying
        {
            get => _isIsMediaPlaying;
            // The callback runs only when the value actually changes, and it re-raises the two
            // progress flags that read IsMediaPlaying.
            set => SetProperty(ref _isIsMediaPlaying, value, () =>
            {
                RaisePropertyChanged(nameof(ShowVideoProgress));
                RaisePropertyChanged(nameof(ShowAudioProgress));
            });
        }

        /// <summary>
        /// Copied from the message viewer or the selected album item; while true PlayVideoOrAudio
        /// returns early and the progress and countdown flags read false.
        /// </summary>
        private bool _askToReplayMedia;

        public bool AskToReplayMedia
        {
            get => _askToReplayMedia;
            set => SetProperty(ref _askToReplayMedia, value);
        }

        private double _mediaDurationSeconds;

        /// <summary>
        /// Zero until MediaElementOnOpenedCommand reports the opened media's duration.
        /// </summary>
        public double MediaDurationSeconds
        {
            get => _mediaDurationSeconds;
            set => SetProperty(ref _mediaDurationSeconds, value);
        }

        private double _mediaPositionSeconds;

        /// <summary>
        /// Fed by position change events; the ended handler snaps it to MediaDurationSeconds.
        /// </summary>
        public double MediaPositionSeconds
        {
            get => _mediaPositionSeconds;
            set => SetProperty(ref _mediaPositionSeconds, value);
        }

        #endregion

        #region countdown timer before the media is played

        /// <summary>
        /// Needs both an enabled timer and a positive counter; once the last tick destroys the
        /// timer, this reads false even though the counter sits at zero.
        /// </summary>
        private bool CountdownTimerIsCounting()
        {
            return _mediaPlayerCountdownTimer is { IsEnabled: true } && CountdownTimerSecondsCounter > 0;
        }

        /// <summary>
        /// <para>force raise on all the properties that is related to the timer</para>
        /// </summary>
        private void RaiseTimerRelatedPropertyChanges()
        {
            RaisePropertyChanged(nameof(AskToReplayMedia));
            RaisePropertyChanged(nameof(ShowMediaElement));
            RaisePropertyChanged(nameof(ShowVideoCountdownTimer));
            RaisePropertyChanged(nameof(ShowVideoProgress));
            RaisePropertyChanged(nameof(ShowAudioProgress));
            RaisePropertyChanged(nameof(CountdownTimerIsActive));
            RaisePropertyChanged(nameof(CountdownTimerIsNotActive));
            // ProgressBarVisible also reads AskToReplayMedia and the stored item status, so it is
            // refreshed with the timer flags.
            RaisePropertyChanged(nameof(ProgressBarVisible));
        }

        /// <summary>
        /// Traced with a length of 3: the counter is set to 3, the media is opened, and ticks at
        /// about 1, 2 and 3 seconds take the counter to 2, 1 and 0, so play starts on the third
        /// tick.
        /// </summary>
        private void StartCountdownTimer(Uri mediaUri)
        {
            // A countdown still running from an earlier activation is stopped, so only one plays.
            DestroyCountdownTimer();
            CreateCountdownTimer();
            // The counter is set before the timer starts so that CountdownTimerIsCounting is true
            // as soon as the timer is enabled.
            CountdownTimerSecondsCounter = StreamMediaCountDownLength;

            // Opening first lets the media load during the countdown; OpenCommand does nothing if
            // the user control has not loaded.
            OpenCommand.Execute(mediaUri);

            _mediaPlayerCountdownTimer.Start();
            // Raised after Start so bindings see the countdown as active.
            RaiseTimerRelatedPropertyChanges();
        }

        private void CountdownTimerTick(Object sender, EventArgs e)
        {
            // Each tick lowers the counter by one; ticks that leave it above zero return without
            // further work.
            CountdownTimerSecondsCounter--;
            if (CountdownTimerSecondsCounter > 0) return;

            GetLogger().Debug("Media countdown timer has expired. Execute play command.");
            // The timer is destroyed before PlayCommand so CountdownTimerIsActive is false while
            // playback starts and when the ended handler checks it.
            DestroyCountdownTimer();
            PlayCommand.Execute();
            RaiseTimerRelatedPropertyChanges();
        }

        private void CreateCountdownTimer()
        {
            // DispatcherTimer ticks on its dispatcher's thread, so the bound properties are
            // changed on that thread.
            _mediaPlayerCountdownTimer = new DispatcherTimer { Interval = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 1) };
            // Every start builds a new timer with its own handler; the old one is stopped and
            // dropped by DestroyCountdownTimer first.
            _mediaPlayerCountdownTimer.Tick += CountdownTimerTick;
        }

        private void DestroyCountdownTimer()
        {
            // The null check lets this run safely when no countdown was ever started.
            if (_mediaPlayerCountdownTimer != null)
            {
                _mediaPlayerCountdownTimer.Stop();
                _mediaPlayerCountdownTimer = null;
            }

            // Raised even when there was no timer, so callers can rely on it to refresh the
            // timer-dependent flags.
            RaiseTimerRelatedPropertyChanges();
        }

        /// <summary>
        /// Computed on each read with no backing field, so bindings learn of changes only through
        /// RaiseTimerRelatedPropertyChanges.
        /// </summary>
        public bool CountdownTimerIsActive => CountdownTimerIsCounting();
        public bool CountdownTimerIsNotActive => !CountdownTimerIsActive;

        #endregion

        #region view model initialization

        /// <summary>
        /// <para>initialize all view model properties used by the view to the default, on each new request</para>
        /// </summary>
        private void Initialize()
        {
            // Any running countdown and playback are stopped before the fields are reset, so a
            // late tick cannot play the previous item.
            DestroyCountdownTimer();

            // Clears IsMediaPlaying even when the control is not loaded and the service call is
            // skipped.
            StopCommand.Execute();
            AskToReplayMedia = false;
            ImageUri = null;
            MediaPositionSeconds = 0;
            MediaDurationSeconds = 0;
            CountdownTimerSecondsCounter = 0;
            // Cleared before the lookups, so an early return below leaves no media item and every
            // MediaType flag reads false.
            MediaItem = null;

            // The item is taken from the current display state, which must be message media or
            // album media.
            switch (DisplayState.State)
            {
                case DisplayStateType.ResidentMessageMedia:
                    // The message is matched by the id the message viewer holds as selected; the
                    // first match wins.
                    var state1 = DisplayState.Resident.Messages.FirstOrDefault(m => m.Id == DisplayState.Resident.MessageViewer.SelectedMessageId);
                    if (state1 == null)
                    {
                        GetLogger().Error("Can not display message media item, no message is selected");
                        // Returning here skips the ImageUri setup and all property raises at the
                        // end of the method.
                        return;
                    }

                    // The replay prompt state is taken from the message viewer rather than from
                    // the message itself.
                    AskToReplayMedia = DisplayState.Resident.MessageViewer.AskToReplayMedia;
                    MediaItem = state1.MessageMedia.GenieMediaItem;
                    break;
                case DisplayStateType.ResidentMemoryAlbumMedia:
                    var state2 = DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected);
                    // The first selected album and its first selected item are used; a missing
                    // album or item both end in the error below.
                    var state3 = state2?.AlbumMediaItems.FirstOrDefault(i => i.IsSelected);
                    if (state3 == null)
                    {
                        GetLogger().Error("Can not display album media item, no album item is selected");
                        return;
                    }

                    AskToReplayMedia = state3.AskToReplayMedia;
                    MediaItem = state3.GenieMediaItem;
                    break;
                default:
                    // Any other state is logged and leaves the viewport empty.
                    GetLogger().Error($"DisplayState.State of {DisplayState.State} is invalid for this view, state must be either {DisplayStateType.ResidentMessageMedia} or {DisplayStateType.ResidentMemoryAlbumMedia}");
                    return;
            }

            // Only images get an ImageUri, built from the item's container and blob name; video
            // and audio are opened later by PlayVideoOrAudio.
            if (MediaTypeImage)
                ImageUri = new Uri(BlobUrlHelper.GetLocalPath(MediaItem.ContainerName, MediaItem.BlobName));

            // The MediaType flags derive from MediaItem, so they are raised after it has been set.
            RaisePropertyChanged(nameof(MediaTypeVideo));
            RaisePropertyChanged(nameof(MediaTypeAudio));
            RaisePropertyChanged(nameof(MediaTypeText));
            RaisePropertyChanged(nameof(MediaTypeImage));

            // Re-raised because AskToReplayMedia, the counter and the playing flag were all reset
            // above.
            RaiseTimerRelatedPropertyChanges();
        }


        #endregion

        #region view events

        /// <summary>
        /// No setup here; MediaService stays null until the view runs UserControlOnLoadedCommand.
        /// </summary>
        public MediaItemViewPortViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }

        /// <summary>
        /// <para>try to play a message video or audio. the logic will automatically start a countdown
        /// and open the media, the video or audio is played when the countdown has expired</para>
        /// </summary>
        private void PlayVideoOrAudio()
        {
            // Guards in order: only video or audio, no pending replay prompt, a loaded control,
            // and nothing already playing; any failed guard returns without starting a countdown.
            if (!MediaTypeVideo && !MediaTypeAudio) return;
            if (AskToReplayMedia) return;

            // Activation can come before the view has loaded; the loaded command calls this method
            // again, so playback then starts from there.
            if (!_isUserControlLoaded) return;
            if (IsMediaPlaying) return;

            // from blob path
            string f = BlobUrlHelper.GetLocalPath(MediaItem.ContainerName, MediaItem.BlobName);

            // The media is played from the local blob path built for the item's container and blob
            // name, not from a remote URL.
            StartCountdownTimer(new Uri(f));
            GetLogger().Debug("Started countdown timer before playing blob: " + f);

            // The replay text and background depend on the media type and are refreshed for the
            // item just started.
            RaisePropertyChanged(nameof(AskToReplayText));
            RaisePropertyChanged(nameof(AskToReplayBackground));
        }

        #endregion

        /// <summary>
        /// Holds the running countdown or null; only one countdown exists at a time.
        /// </summary>
        private DispatcherTimer _mediaPlayerCountdownTimer;
        private bool _isActive;
        private bool _isUserControlLoaded;


        /// <summary>
        /// Activated or DeActivated runs before the field is stored, so during those calls IsActive
        /// still returns the previous value.
        /// </summary>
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

        /// <summary>
        /// Handlers are not stored, so subscribers to this event are never called.
        /// </summary>
        public event EventHandler IsActiveChanged
        {
            add { }
            remove { }
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        /// <summary>
        /// Assigned by the loaded command; null when the view passes null, in which case the loaded
        /// flag is false too.
        /// </summary>
        public IGenieMediaViewerService MediaService { get; private set; }

        /// <summary>
        /// Number of one-second ticks before playback, so media starts about three seconds after
        /// the countdown begins.
        /// </summary>
        private const int StreamMediaCountDownLength = 3;

        public MediaOpenedEventArgs MediaOpenedEventArgs { get; set; }
        public EventArgs EventArgs { get; set; }
        public MediaFailedEventArgs MediaFailedEventArgs { get; set; }
        public PositionChangedEventArgs PositionChangedEventArgs { get; set; }

        #region media stop wrappers

        /// <summary>
        /// Used on deactivation; the loaded check and the IsMediaPlaying reset happen inside
        /// StopCommand.
        /// </summary>
        private void StopPlaying()
        {
            StopCommand.Execute();
        }

        #endregion


        #region ffme commands

        private DelegateCommand<IGenieMediaViewerService> _userControlOnLoadedCommand;

        public DelegateCommand<IGenieMediaViewerService> UserControlOnLoadedCommand
        {
            get
            {
                // The message is written each time the property is read, while the command itself
                // is created only once and cached.
                System.Diagnostics.Debug.WriteLine("MediaItemViewPortViewModel.OnLoadedCommand");

                return _userControlOnLoadedCommand ?? (_userControlOnLoadedCommand = new DelegateCommand<IGenieMediaViewerService>(ms =>
                {
                    // The loaded flag follows whether a service was passed, so a null service
                    // makes Open, Play, Stop and Pause skip the service.
                    _isUserControlLoaded = ms != null;

                    MediaService = ms;
                    // Retries playback now that the service exists, for activations that ran
                    // before the view loaded.
                    PlayVideoOrAudio();
                }));
            }
        }

        private DelegateCommand<PositionChangedEventArgs> _mediaElementPositionChangedCommand;

        // occurs when any element on the media graph has a media position change
        public DelegateCommand<PositionChangedEventArgs> MediaElementPositionChangedCommand =>
            _mediaElementPositionChangedCommand ?? (_mediaElementPositionChangedCommand = new DelegateCommand<PositionChangedEventArgs>(e =>
            {
                // Stored in seconds for the progress bar binding.
                MediaPositionSeconds = e.Position.TotalSeconds;
            }));

        private DelegateCommand<MediaOpenedEventArgs> _mediaElementOnOpenedCommand;

        public DelegateCommand<MediaOpenedEventArgs> MediaElementOnOpenedCommand
        {
            get
            {
                System.Diagnostics.Debug.WriteLine("MediaItemViewPortViewModel.OnOpenedCommand");

                return _mediaElementOnOpenedCommand ?? (_mediaElementOnOpenedCommand = new DelegateCommand<MediaOpenedEventArgs>(e =>
                {
                    // The duration comes from the opened media's info and serves as the progress
                    // maximum.
                    MediaDurationSeconds = e.Info.Duration.TotalSeconds;
                }));
            }
        }



        private DelegateCommand<MediaStateChangedEventArgs> _mediaElementOnStateChangedCommand;


        /// <summary>
        /// The command is bound but does nothing with state changes.
        /// </summary>
        public DelegateCommand<MediaStateChangedEventArgs> MediaElementStateChangedCommand =>
            _mediaElementOnStateChangedCommand ?? (_mediaElementOnStateChangedCommand = new DelegateCommand<MediaStateChangedEventArgs>(e =>
            {
            }));

        private DelegateCommand<MediaFailedEventArgs> _mediaElementOnFailedCommand;

        public DelegateCommand<MediaFailedEventArgs> MediaElementOnFailedCommand
        {
            get
            {
                return _mediaElementOnFailedCommand ?? (_mediaElementOnFailedCommand = new DelegateCommand<MediaFailedEventArgs>(e =>
                {
                    // A failure is only logged; no status is sent and IsMediaPlaying stays as it
                    // was.
                    GetLogger().Error(e.ErrorException, "MediaElementOnFailedCommand()");
                }));
            }
        }

        private DelegateCommand<EventArgs> _mediaElementOnEndedCommand;

        /// <summary>
        /// Called when a media element playback has ended
        /// </summary>
        public DelegateCommand<EventArgs> MediaElementOnEndedCommand =>
            _mediaElementOnEndedCommand ?? (_mediaElementOnEndedCommand = new DelegateCommand<EventArgs>(_ =>
            {
                // Snapping position to duration fills the progress bar, and the same value is sent
                // with the Ended status.
                MediaPositionSeconds = MediaDurationSeconds;
                // Cleared before the countdown check, so the progress rows hide even when no Ended
                // status is sent.
                IsMediaPlaying = false;

                if (CountdownTimerIsActive) return;
                // dont send status update playback ended when countdown timer is ticking

                SendSmsMediaStatusMessage(MediaStatusType.Ended, MediaPositionSeconds);
            }));

        private DelegateCommand<Uri> _openCommand;

        public DelegateCommand<Uri> OpenCommand
        {
            get
            {
                return _openCommand ?? (_openCommand = new DelegateCommand<Uri>(uri =>
                {
                    // Without a loaded control the open request is dropped and nothing is queued.
                    if (_isUserControlLoaded)
                        MediaService.Open(uri);
                }));
            }
        }

        private DelegateCommand _playCommand;

        public DelegateCommand PlayCommand
        {
            get
            {
                return _playCommand ?? (_playCommand = new DelegateCommand(() =>
                {
                    if (_isUserControlLoaded)
                    {
                        // The flag is set before playing so the progress rows show, and Started is
                        // sent with this view model as its payload.
                        IsMediaPlaying = true;
                        MediaService.Play();
                        SendSmsMediaStatusMessage(MediaStatusType.Started, this);
                    }
                }));
            }
        }

        private DelegateCommand _stopCommand;

        public DelegateCommand StopCommand
        {
            get
            {
                return _stopCommand ?? (_stopCommand = new DelegateCommand(() =>
                {
                    // The service is skipped when not loaded, but the playing flag is cleared
                    // either way.
                    if (_isUserControlLoaded)
                        MediaService.Stop();
                    IsMediaPlaying = false;

                }));
            }
        }

        private DelegateCommand _pauseCommand;

        public DelegateCommand PauseCommand
        {
            get
            {
                return _pauseCommand ?? (_pauseCommand = new DelegateCommand(() =>
                {
                    if (_isUserControlLoaded)
                        MediaService.Pause();
                    // Pausing clears IsMediaPlaying, which hides the progress rows, and sends a
                    // Paused status.
                    IsMediaPlaying = false;
                    SendSmsMediaStatusMessage(MediaStatusType.Paused, this);
                }));
            }
        }

        #endregion



        /// <summary>
        /// <para>activated method is a legacy IActiveAware name after renaming it to a standard IView name</para>
        /// </summary>

        #region IView implementation

        public void Activated()
        {
            // What to do depends on which view handed over to this one; the service opens the
            // message viewer from the new message summary and the phone book. A transfer from any
            // state not listed here throws.
            switch (DisplayState.TransferredFromHandlerForStateType)
            {
                // Transfers from message-related views read the status from the message viewer's
                // selected message.
                case DisplayStateType.NewMessagesState:
                case DisplayStateType.PhoneBookState:
                case DisplayStateType.ResidentMessageList:
                case DisplayStateType.ResidentMessageInbox:
                case DisplayStateType.ResidentMessageArchive:
                case DisplayStateType.ResidentMessageListDelete:
                    
                    switch (DisplayState.Resident.MessageViewer.SelectedMessageMediaStatus)
                    {
                        // Coming back to paused or started media, the matching command is re-run
                        // instead of resetting, so the item keeps its state; media that already
                        // plays is left playing, since the service answers Started with a state.
                        case MediaStatusType.Paused:
                            // Re-running pause sends another Paused status along with the service
                            // call.
                            PauseCommand.Execute();
                            break;
                        case MediaStatusType.Started:
                            // Play runs only if this view model does not already consider the
                            // media playing, so running playback is not restarted.
                            if (!IsMediaPlaying) { PlayCommand.Execute(); }
                            break;
                        // Unseen media is reset and the countdown starts from the beginning.
                        case MediaStatusType.NotSeen:
                            Initialize();
                            PlayVideoOrAudio();
                            break;
                        case MediaStatusType.Ended:

                            // Even with a message-related origin, the current state may be album
                            // media, and then the album item's replay flag is used.
                            if (DisplayState.State == DisplayStateType.ResidentMemoryAlbumMedia)
                            {
                                // in slide show state the ended video/audio moves on to the next memory album item
                                if (DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected).IsSlideShow)
                                    SendSmsMediaStatusMessage(MediaStatusType.SlideShowTimerStart, "video/audio ended, go to next memory album item");

                                var memory = DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected);
                                var media = memory?.AlbumMediaItems.FirstOrDefault(i => i.IsSelected);
                                if (media != null)
                                    AskToReplayMedia = media.AskToReplayMedia;

                                // The full timer flag set is raised here because AskToReplayMedia
                                // feeds several of them.
                                RaiseTimerRelatedPropertyChanges();
                            }
                            else
                            {
                                // For messages only the replay flag and progress bar are updated;
                                // the item and media state are left as they were.
                                AskToReplayMedia = DisplayState.Resident.MessageViewer.AskToReplayMedia;
                                RaisePropertyChanged(nameof(ProgressBarVisible));
                            }

                            break;
                        default:
                            // Any other status is handled like NotSeen: reset, then try to start
                            // the countdown.
                            Initialize();
                            PlayVideoOrAudio();
                            break;

                    }
                    break;
                // Album and text origins read the status of the selected album's selected item; a
                // missing album or item yields null and falls to the default branch.
                case DisplayStateType.ResidentMemoryAlbumList:
                case DisplayStateType.ResidentMemoryAlbumMedia:
                case DisplayStateType.TextState:
                    var album = DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected);
                    switch (album?.AlbumMediaItems.FirstOrDefault(a => a.IsSelected)?.MediaPlayerStatus)
                    {
                        case MediaStatusType.Paused:
                            PauseCommand.Execute();
                            break;
                        case MediaStatusType.Started:
                            if (!IsMediaPlaying) { PlayCommand.Execute(); }
                            break;
                        // An ended item of a slide show moves the slide show on; other ended items
                        // show the replay prompt through the default branch.
                        case MediaStatusType.Ended when album.IsSlideShow:
                            // The slide show is moved on without re-initialising, so the previous
                            // item stays displayed.
                            SendSmsMediaStatusMessage(MediaStatusType.SlideShowTimerStart, "video/audio ended, go to next memory album item");
                            break;
                        case MediaStatusType.NotSeen:
                            Initialize();
                            PlayVideoOrAudio();
                            break;
                        default:
                            
                            // Ended items outside a slide show land here; Initialize copies the
                            // item's AskToReplayMedia, and when that is true PlayVideoOrAudio
                            // returns without playing.
                            Initialize();
                            PlayVideoOrAudio();
                            break;
                    }

                    break;
                default:
                    // The exception leaves the IsActive setter before _isActive is stored.
                    GetLogger().Fatal($"MediaItemViewPortViewModel is not prepared to handle a transfer from state: {DisplayState.TransferredFromHandlerForStateType}. The display is going to die now! ");
                    throw new ApplicationException("MediaItemViewPortViewModel. WTF?!");
            }

         }


        /// <summary>
        /// The display state is refreshed first so Activated reads current statuses and selections.
        /// </summary>
        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {

            // Playback is stopped before the timer is destroyed, and destroying it also re-raises
            // the timer-dependent flags.
            StopPlaying();
            DestroyCountdownTimer();


        }

        #endregion
    }
}
