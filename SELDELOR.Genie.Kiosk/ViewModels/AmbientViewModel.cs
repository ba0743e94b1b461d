/*
 * Cycles ambient media on the kiosk screen. The playlist is built from the kiosk manifest joined
 * to its downloaded media items: images are shown by URL, and audio and video go to a media
 * service that the view passes in when its control loads. PlayNext does the main work. It stops
 * what is playing, picks the next valid manifest entry or else the next default item, dispatches
 * on the MIME type, and in its finally block calls StartPlaylistTimer. Opening media starts a 100
 * ms DispatcherTimer, and its tick calls Play. Activated and DeActivated start and stop the cycle
 * around navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.Shared.Helpers;
using SELDELOR.Genie.Kiosk.Views;
using SELDELOR.Genie.Shared.Helpers;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Commands;
using Prism.Regions;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.ViewModels
{
    public class AmbientViewModel : GenieViewModelBase, IView, IActiveAware, INavigationAware
    {
        /// <summary>
        /// Returned by Name.
        /// </summary>
        public const string ViewName = "AmbientView";

        public AmbientViewModel(IRegionManager regionManager) : base(regionManager)
        {
            // System.Timers.Timer fires on a thread-pool thread; its handler hands PlayNext to the
            // UI thread, where the media player and the other callers of PlayNext run.
            _playlistTimer = new Timer();
            _playlistTimer.Elapsed += OnPlaylistTimerElapsed;
            // With AutoReset the timer keeps firing every Interval until it is stopped. Stop halts
            // it and StartPlaylistTimer restarts it with a fresh Interval on every PlayNext.
            _playlistTimer.AutoReset = true;
            // Playback is not started in the opened handler itself. It waits for one tick of this
            // 100 ms timer.
            _mediaReadyTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 0, 100)};
            _mediaReadyTimer.Tick += MediaReadyTick;
        }

        /// <summary>
        /// Is 0 before Activated has built the playlist model.
        /// </summary>
        private int PlaylistCount => _playlistModel?.Playlist == null ? 0 : _playlistModel.Playlist.Count;

        public string ImageSourceUrl
        {
            get => _imageSourceUrl;
            set => SetProperty(ref _imageSourceUrl, value);
        }

        public bool IsEmptyPlaylist
        {
            get => _isEmptyPlaylist;
            set => SetProperty(ref _isEmptyPlaylist, value);
        }

        public IAmbientMediaService MediaService { get; private set; }

        /// <summary>
        /// The view calls this each time its control loads. Every load replaces MediaService, and
        /// only the first load starts playback. Until then, Activated relies on the playlist timer.
        /// </summary>
        public DelegateCommand<IAmbientMediaService> UserControlOnLoadedCommand =>
            _userControlOnLoadedCommand ?? (_userControlOnLoadedCommand =
                new DelegateCommand<IAmbientMediaService>(ms =>
                {
                    MediaService = ms;
                    if (!_ambientUserControlIsLoaded)
                    {
                        PlayNext();
                    }

                    _ambientUserControlIsLoaded = true;
                })
            );

        public DelegateCommand<MediaOpenedEventArgs> MediaElementOnOpenedCommand =>
            _mediaElementOnOpenedCommand ?? (_mediaElementOnOpenedCommand =
                new DelegateCommand<MediaOpenedEventArgs>(_ =>
                {
                    // Play runs from MediaReadyTick about 100 ms later, not here.
                    _mediaReadyTimer.Start();
                })
            );

        public DelegateCommand<EventArgs> MediaElementOnEndedCommand =>
            _mediaElementOnEndedCommand ?? (_mediaElementOnEndedCommand =
                new DelegateCommand<EventArgs>(_ =>
                {
                    // Only a finished video advances at once. When audio ends, IsPlayingVideo is
                    // false, so the playlist timer moves on instead.
                    if (IsPlayingVideo)
                    {
                        PlayNext();
                    }
                })
            );

        /// <summary>
        /// The error box closes itself after 3000 ms. The playlist is not advanced here; the
        /// running playlist timer still moves on.
        /// </summary>
        public DelegateCommand<MediaFailedEventArgs> MediaElementOnFailedCommand => _mediaElementOnFailedCommand ??
            (_mediaElementOnFailedCommand = new DelegateCommand<MediaFailedEventArgs>(e => AutoClosingMessageBox.Show(
                $"Media Failed: {e.ErrorException.GetType()}{Environment.NewLine}{e.ErrorException.Message}",
                "MediaPlayer Error", 3000, MessageBoxButton.OK, MessageBoxImage.Error))
            );

        public DelegateCommand<Uri> OpenCommand => _openCommand ??
            (_openCommand = new DelegateCommand<Uri>(
                url =>
                {
                    // Opens the BlobUri property and ignores the argument. Callers set BlobUri
                    // just before executing, so the two match.
                    MediaService.Open(BlobUri);
                }));

        public DelegateCommand PlayCommand => _playCommand ??
            (_playCommand = new DelegateCommand(
                () =>
                {
                    // Reached through MediaReadyTick after an Open, which only happens once
                    // MediaService is set.
                    MediaService.Play();
                    IsPlaying = true;
                }));

        public DelegateCommand StopCommand => _stopCommand ??
            (_stopCommand = new DelegateCommand(
                () =>
                {
                    // Null-conditional because PlayNext calls Stop before the user control has
                    // loaded and supplied a service.
                    MediaService?.Stop();
                    IsPlaying = false;
                }));

        public MediaOpenedEventArgs MediaOpenedEventArgs { get; set; }

        public EventArgs EventArgs { get; set; }

        public MediaFailedEventArgs MediaFailedEventArgs { get; set; }

        public bool IsPlayingVideo
        {
            get => _isPlayingVideo;
            set => SetProperty(ref _isPlayingVideo, value);
        }

        public Uri BlobUri
        {
            get => _blobUri;
            set => SetProperty(ref _blobUri, value);
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            set => SetProperty(ref _isPlaying, value);
        }

        /// <summary>
        /// The three type flags are computed from the current blob's content type, so they change
        /// without notification. PlayNext raises them after each pick.
        /// </summary>
        public bool IsImageBlob => BlobUrlHelper.GetMimeTypeName(_currentAmbientMediaBlob?.ContentType) == "image";

        public bool IsVideoBlob => BlobUrlHelper.GetMimeTypeName(_currentAmbientMediaBlob?.ContentType) == "video";

        public bool IsAudioBlob => BlobUrlHelper.GetMimeTypeName(_currentAmbientMediaBlob?.ContentType) == "audio";

        /// <summary>
        /// Stays false while a video is opening, because IsPlayingVideo is only set by
        /// MediaReadyTick.
        /// </summary>
        public bool ShowMediaElement => IsVideoBlob && IsPlayingVideo;

        /// <summary>
        /// The X-prefixed texts are looked up by key once, in Activated.
        /// </summary>
        public string XEmptyPlaylistMessage
        {
            get => _xEmptyPlaylistMessage;
            set => SetProperty(ref _xEmptyPlaylistMessage, value);
        }

        public string XReplaceHandset
        {
            get => _xReplaceHandset;
            set => SetProperty(ref _xReplaceHandset, value);
        }

        public string XActivating
        {
            get => _xActivating;
            set => SetProperty(ref _xActivating, value);
        }

        public string XOffline
        {
            get => _xOffline;
            set => SetProperty(ref _xOffline, value);
        }

        public string XUnrecognizedKey
        {
            get => _xUnrecognizedKey;
            set => SetProperty(ref _xUnrecognizedKey, value);
        }

        public string XPhoneBookNoKey
        {
            get => _xPhoneBookNoKey;
            set => SetProperty(ref _xPhoneBookNoKey, value);
        }

        public string XMemoryAlbumNoKey
        {
            get => _xMemoryAlbumNoKey;
            set => SetProperty(ref _xMemoryAlbumNoKey, value);
        }

        /// <summary>
        /// Makes two passes over the manifest. The first pass walks distinct media item ids and
        /// counts standard, announcement and invalid blobs; ids with no blob are skipped and not
        /// counted. The second pass keeps every manifest entry that has a blob, in manifest order,
        /// with duplicates and invalid blobs included, and GetNextMediaItem filters them later.
        /// Example: manifest ids A, B, A, C with A a valid AmbientMedia blob, B an invalid
        /// announcement and no blob for C gives Standard 1, Announcement 1, Missing 1 and a
        /// Playlist of A, B, A.
        /// </summary>
        private AmbientViewModelPlaylist InitializeViewModelPlaylist()
        {
            // Create the initial playlist including valid items from the manifest.
            var playlist = new AmbientViewModelPlaylist
            {
                Playlist = new List<AmbientViewModelPlaylistItem>(),
                MissingFilesMsg = string.Empty,
                DefaultCount = DisplayState.Kiosk.DefaultAmbientMedia.Count
            };

            foreach (var mediaItemId in DisplayState.Kiosk.AmbientManifest.Select(x => x.MediaItemId).Distinct())
            {
                var mediaBlob = DisplayState.Kiosk.AmbientMedia.Find(b => b.MediaItemId == mediaItemId);
                if (mediaBlob == null)
                {
                    continue;
                }

                // Any media type other than AmbientMedia counts as an announcement.
                if (mediaBlob.MediaType == AmbientMediaType.AmbientMedia)
                {
                    playlist.StandardCount += 1;
                }
                else
                {
                    playlist.AnnouncementCount += 1;
                }

                if (!GenieRules.IsValidAmbientMediaBlob(mediaBlob))
                {
                    playlist.MissingCount += 1;
                    // Adds one line per invalid blob; the whole text is appended to the info log
                    // below.
                    playlist.MissingFilesMsg += $"\n{mediaBlob.MediaType}: {mediaBlob.ContainerName}/{mediaBlob.BlobName}";
                }
            }

            foreach (var item in DisplayState.Kiosk.AmbientManifest)
            {
                var blob = DisplayState.Kiosk.AmbientMedia.Find(b => b.MediaItemId == item.MediaItemId);
                if (blob != null)
                {
                    playlist.Playlist.Add(new AmbientViewModelPlaylistItem {ManifestItem = item, Blob = blob});
                }
            }

            var infoMsg = $"Ambient playlist has {playlist.StandardCount} standard items," +
                          $"{playlist.AnnouncementCount} announcement items, and {playlist.DefaultCount} default items.";

            if (playlist.MissingCount > 0)
            {
                infoMsg += $"\n\t{playlist.MissingCount} playlist item(s) have no associated local file:" +
                           playlist.MissingFilesMsg;
            }

            GetLogger().Info(infoMsg);

            return playlist;
        }

        /// <summary>
        /// Returns 1 second when the control has not loaded or nothing is current, so the next
        /// attempt comes quickly. Otherwise it uses the manifest Duration of the first playlist
        /// entry with the current media item id, or 15 when that is 0 or less or the blob is a
        /// default item that is not in the playlist. Duplicate entries therefore share the first
        /// entry's duration.
        /// </summary>
        private int CalculatePlaylistTimerIntervalInSeconds()
        {
            GetLogger().Trace("CalculatePlaylistTimerInterval()");
            var timerInterval = 15;
            if (!_ambientUserControlIsLoaded || _currentAmbientMediaBlob == null)
            {
                return 1;
            }

            var item = _playlistModel?.Playlist.FirstOrDefault(m =>
                m.Blob.MediaItemId == _currentAmbientMediaBlob.MediaItemId);

            if (item != null && item.ManifestItem.Duration > 0)
            {
                timerInterval = item.ManifestItem.Duration;
            }

            return timerInterval;
        }

        /// <summary>
        /// No timer runs for an empty playlist or a single-entry playlist. A single video still
        /// repeats through its ended event. When only default media exist, PlaylistCount is 0 and
        /// the timer does run.
        /// </summary>
        private void StartPlaylistTimer()
        {
            if (IsEmptyPlaylist || PlaylistCount == 1)
            {
                return;
            }

            // Resume playback until the timer fires or there is a state change.
            _playlistTimer.Interval = (CalculatePlaylistTimerIntervalInSeconds() + 1) * 1000;
            GetLogger()
                .Debug(
                    $"StartPlaylistTimer() Interval={_playlistTimer.Interval}ms    " + $"(type={_currentAmbientMediaBlob?.MediaType}  id={_currentAmbientMediaBlob?.MediaItemId})");
            _playlistTimer.Start();
        }

        private void MediaReadyTick(object sender, EventArgs e)
        {
            // Stopping first makes the DispatcherTimer one-shot; otherwise it would call Play
            // every 100 ms.
            _mediaReadyTimer.Stop();

            PlayCommand.Execute();
            // Set only after play has begun, so ShowMediaElement turns on once the video is
            // actually running.
            IsPlayingVideo = IsVideoBlob;
            RaisePropertyChanged(nameof(ShowMediaElement));
        }

        /// <summary>
        /// Stops the player and the playlist timer and clears both media sources, so no image or
        /// URI from the previous item stays shown while the next one is chosen.
        /// </summary>
        private void Stop()
        {
            StopCommand.Execute();

            if (_playlistTimer.Enabled)
            {
                _playlistTimer.Stop();
            }

            BlobUri = null;
            ImageSourceUrl = null;
            IsPlayingVideo = false;
        }

        /// <summary>
        /// Round-robin over the default media, with no validity check. Activated sets the index to
        /// Count, so the first call steps past the end and wraps to 0. Returns null when there are
        /// no default items.
        /// </summary>
        private AmbientMediaBlob GetNextDefaultMediaItem()
        {
            if (DisplayState.Kiosk.DefaultAmbientMedia.Count == 0)
            {
                return null;
            }

            _defaultPlaylistIndex++;
            if (_defaultPlaylistIndex >= DisplayState.Kiosk.DefaultAmbientMedia.Count)
            {
                _defaultPlaylistIndex = 0;
            }

            return DisplayState.Kiosk.DefaultAmbientMedia[_defaultPlaylistIndex];
        }

        private AmbientMediaBlob GetNextMediaItem()
        {
            AmbientMediaBlob mediaItem = null;
            if (PlaylistCount > 0)
            {
                // Activated sets the index to the last item, so the first increment wraps to 0, the
                // scan begins at the first item and ends after one lap.
                var startIndex = _manifestPlaylistItemIndex;
                var i = startIndex;
                bool isValidMedia;
                do
                {
                    i++;
                    if (i >= PlaylistCount)
                    {
                        i = 0;
                    }
                    // Example: 3 entries, index 2 after Activated, and validity false, true, true.
                    // The scan checks i = 0 (invalid), then i = 1 (valid), and selects index 1. If
                    // all are invalid, it checks 0, 1 and 2, stops back at 2 with none valid, and
                    // falls back to the defaults.
                    isValidMedia = GenieRules.IsValidAmbientMediaBlob(_playlistModel?.Playlist[i].Blob);
                } while (!isValidMedia && i != startIndex);

                if (isValidMedia)
                {
                    _manifestPlaylistItemIndex = i;
                    mediaItem = _playlistModel?.Playlist[_manifestPlaylistItemIndex].Blob;
                }
            }

            // An empty playlist, or a lap with no valid blob, uses the default media rotation
            // instead.
            return mediaItem ?? GetNextDefaultMediaItem();
        }

        private void PlayNext()
        {
            GetLogger().Trace("PlayNext()");
            try
            {
                // Clears the previous item before anything else, including the early-return path
                // below.
                Stop();

                if (MediaService == null)
                {
                    // _currentAmbientMediaBlob has not been replaced yet, so this tests the item
                    // that was current before this call. If it needs a player that has not
                    // arrived, the same item is retried at the timer interval.
                    if (IsAudioBlob || IsVideoBlob)
                    {
                        // user control not loaded yet. just move on at playlist interval.
                        GetLogger().Warn("Ambient mode is unable to stream media until the user control fires its loaded evennt");
                        StartPlaylistTimer();
                        return;
                    }
                }

                // Get next media from the playlist
                _currentAmbientMediaBlob = GetNextMediaItem();
                // Null only when neither the playlist nor the defaults yield an item. The screen
                // stays cleared and the finally block still restarts the timer.
                if (_currentAmbientMediaBlob == null)
                {
                    return;
                }

                GetLogger()
                    .Debug(
                        $"PlayNext()  type={_currentAmbientMediaBlob.ContentType}    id={_currentAmbientMediaBlob.MediaItemId}");

                var url = BlobUrlHelper.GetLocalPath(_currentAmbientMediaBlob.ContainerName, _currentAmbientMediaBlob.BlobName);

                // Set up to display the media according to its type
                if (IsAudioBlob)
                {
                    PlayAudioTrack(url);
                }

                if (IsVideoBlob)
                {
                    PlayVideo(url);
                }

                if (IsImageBlob)
                {
                    PlayImage(url);
                }

                // The type flags and ShowMediaElement are computed properties, so the view is told
                // explicitly.
                RaisePropertyChanged(nameof(IsVideoBlob));
                RaisePropertyChanged(nameof(IsImageBlob));
                RaisePropertyChanged(nameof(IsAudioBlob));
                RaisePropertyChanged(nameof(ShowMediaElement));
            }
            finally
            {
                // Runs even when the body throws or returns early, so the playlist keeps cycling.
                // The early-return path at the MediaService check has already started the timer
                // once.
                StartPlaylistTimer();
            }
        }

        /// <summary>
        /// Without a media service the track is skipped silently and the playlist timer moves on.
        /// Playback itself starts later, after the opened event and the ready tick.
        /// </summary>
        private void PlayAudioTrack(string url)
        {
            if (MediaService == null)
            {
                return;
            }

            BlobUri = new Uri(url);
            OpenCommand.Execute(BlobUri);
        }

        /// <summary>
        /// Same path as audio. The difference shows only in MediaReadyTick, which sets
        /// IsPlayingVideo from IsVideoBlob.
        /// </summary>
        private void PlayVideo(string url)
        {
            if (MediaService == null)
            {
                return;
            }

            BlobUri = new Uri(url);
            OpenCommand.Execute(BlobUri);
        }

        /// <summary>
        /// Images need no player; setting the bound URL is enough.
        /// </summary>
        private void PlayImage(string url)
        {
            ImageSourceUrl = url;
        }

        /// <summary>
        /// Runs on a thread-pool thread. PlayNext is queued onto the UI thread because it touches
        /// bound properties and the media service.
        /// </summary>
        private void OnPlaylistTimerElapsed(object source, ElapsedEventArgs e)
        {
            if (!IsEmptyPlaylist)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(PlayNext);
            }
        }

        public void Activated()
        {
            GetLogger().Trace("AmbientViewModel.Activated()");
            if (DisplayState == null)
            {
                return;
            }

            // The playlist is built on the first activation only; later activations reuse it as
            // built.
            if (_playlistModel == null)
            {
                _playlistModel = InitializeViewModelPlaylist();
            }

            // The sum of valid manifest items and default items. Example: Standard 2, Announcement
            // 1, Missing 3, Default 0 gives 0, so the playlist counts as empty and the timer never
            // starts.
            IsEmptyPlaylist = _playlistModel?.StandardCount + _playlistModel?.AnnouncementCount -
                              _playlistModel?.MissingCount + _playlistModel?.DefaultCount <= 0;

            // Both indexes are reset, so the next pick wraps to the start of each list.
            _manifestPlaylistItemIndex = PlaylistCount - 1;
            // Set to Count rather than Count - 1 because GetNextDefaultMediaItem wraps any index
            // that is at or past the end back to 0.
            _defaultPlaylistIndex = DisplayState.Kiosk.DefaultAmbientMedia.Count;
            // XMemoryAlbumNoKey is assigned last and serves as the loaded-once flag for all seven
            // texts.
            if (XMemoryAlbumNoKey == null)
            {
                XActivating = GetTextForExpressionKey("Activating");
                XUnrecognizedKey = GetTextForExpressionKey("UnrecognizedKey");
                XReplaceHandset = GetTextForExpressionKey("ReplaceHandset");
                XEmptyPlaylistMessage = GetTextForExpressionKey("NoAmbientPlaylist");
                XOffline = GetTextForExpressionKey("Offline");
                XPhoneBookNoKey = GetTextForExpressionKey("PhoneBookNoKey");
                XMemoryAlbumNoKey = GetTextForExpressionKey("MemoryAlbumNoKey");
            }

            RequestHandsetDown = DisplayState.Kiosk.RequestHandsetDown;
            // Pending informational messages take precedence, and no media is started on this
            // activation. An activation in progress also clears the key-error flags, so only that
            // message is shown.
            if (ResidentActivationInProgress || ShowUnRecognizedKeyMessage || ShowPhoneBookNoKeyMessage || ShowMemoryAlbumNoKeyMessage)
            {
                if (ResidentActivationInProgress)
                {
                    ShowUnRecognizedKeyMessage = false;
                    ShowMemoryAlbumNoKeyMessage = false;
                    ShowPhoneBookNoKeyMessage = false;
                }

                StartInformationalMessageTimer();
            }
            else if (_ambientUserControlIsLoaded)
            {
                PlayNext();
            }
            else
            {
                StartPlaylistTimer();
            }
        }

        /// <summary>
        /// The same instance is reused for every navigation to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            DeActivated();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ReActivate();
        }

        /// <summary>
        /// A plain property here; unlike the other view models, setting it does not call Activated
        /// or DeActivated.
        /// </summary>
        public bool IsActive { get; set; }

        public event EventHandler IsActiveChanged;

        public string Name => ViewName;

        public bool Active => IsActive;

        /// <summary>
        /// Reloads the display state from the base class before activating, so the kiosk data read
        /// by Activated is current.
        /// </summary>
        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        /// <summary>
        /// Stops both timers as well, so a pending ready tick or playlist tick cannot start media
        /// after the view has gone. _ambientUserControlIsLoaded is not reset.
        /// </summary>
        public void DeActivated()
        {
            StopInformationalMessageTimer();
            Stop();
            _mediaReadyTimer.IsEnabled = false;
            _playlistTimer.Enabled = false;
        }

        /// <summary>
        /// Playlist Manager
        /// </summary>
        private AmbientViewModelPlaylist _playlistModel;

        private string _imageSourceUrl;

        private bool _isEmptyPlaylist;

        /// <summary>
        /// Position in DefaultAmbientMedia of the last default item played.
        /// </summary>
        private int _defaultPlaylistIndex;
        /// <summary>
        /// Position in the playlist of the last manifest entry played; the next scan starts after
        /// it.
        /// </summary>
        private int _manifestPlaylistItemIndex;
        /// <summary>
        /// Drives the type flags, the timer interval and the retry check in PlayNext.
        /// </summary>
        private AmbientMediaBlob _currentAmbientMediaBlob;
        /// <summary>
        /// Set on the first control load and cleared nowhere in this class.
        /// </summary>
        private bool _ambientUserControlIsLoaded;
        private readonly Timer _playlistTimer;
        private Uri _blobUri;
        private readonly DispatcherTimer _mediaReadyTimer;
        private DelegateCommand<IAmbientMediaService> _userControlOnLoadedCommand;
        private DelegateCommand<MediaOpenedEventArgs> _mediaElementOnOpenedCommand;
        private DelegateCommand<EventArgs> _mediaElementOnEndedCommand;
        private DelegateCommand<MediaFailedEventArgs> _mediaElementOnFailedCommand;
        private DelegateCommand<Uri> _openCommand;
        private DelegateCommand _playCommand;
        private DelegateCommand _stopCommand;
        private bool _isPlayingVideo;
        private bool _isPlaying;
        private string _xEmptyPlaylistMessage;
        private string _xReplaceHandset;
        private string _xActivating;
        private string _xOffline;
        private string _xUnrecognizedKey;
        private string _xPhoneBookNoKey;
        private string _xMemoryAlbumNoKey;
    }

    /// <summary>
    /// The counts describe distinct manifest media ids, while Playlist holds every manifest entry
    /// that has a blob, so the counts and the list length can differ.
    /// </summary>
    class AmbientViewModelPlaylist
    {
        public int DefaultCount { get; set; }
        public int StandardCount { get; set; }
        public int AnnouncementCount { get; set; }

        public int MissingCount { get; set; }
        public string MissingFilesMsg { get; set; }

        public List<AmbientViewModelPlaylistItem> Playlist { get; set; }
    }

    /// <summary>
    /// Pairs a manifest entry, which supplies Duration, with its media blob.
    /// </summary>
    class AmbientViewModelPlaylistItem
    {
        public AmbientPlaylistManifestItem ManifestItem { get; set; }
        public AmbientMediaBlob Blob { get; set; }
    }
}
