using System;
using System.Reflection;
using System.Text.Json;
using System.Windows.Threading;
using System.Xml;
using NLog;
using Prism.Mvvm;
using Prism.Regions;
using SELDELOR.Genie.Kiosk.Shared.Resources;
using SELDELOR.Genie.Kiosk.Shared.Resources.Language;
using SELDELOR.Genie.MessageQueuing;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.Kiosk.Shared
{
    /// <summary>
    /// Base of the display's view models. The display state is the context of the main window's
    /// region, where the view manager puts every state the state machine service sends; the kiosk
    /// flags the views show are copied from it. Media status goes back to the service on its
    /// queue.
    /// </summary>
    public class GenieViewModelBase : BindableBase
    {
        private const string MainRegionName = "MainWindowContentRegion";
        private const int InformationalMessageSeconds = 5;
        private const string KioskLanguageResource = "SELDELOR.Genie.Kiosk.Shared.Resources.Language.Kiosk.LangEN.xml";

        private static CustomMessageQueue _mediaStatusQueue;
        private static UILanguageDefn _kioskLanguage;

        private IGenieDisplayState _displayState;
        private DispatcherTimer _informationalMessageTimer;
        private bool _requestHandsetDown;
        private string _requestHandsetDownText;
        private bool _residentActivationInProgress;
        private bool _showUnRecognizedKeyMessage;
        private bool _showPhoneBookNoKeyMessage;
        private bool _showMemoryAlbumNoKeyMessage;
        private bool _kioskIsOffline;

        protected GenieViewModelBase(IRegionManager regionManager)
        {
            RegionManager = regionManager;
        }

        protected IRegionManager RegionManager { get; }

        /// <summary>
        /// The newest display state; read from the main region on first use, so a view model that
        /// is activated by its region before any refresh still has it. Null before the first state.
        /// </summary>
        public IGenieDisplayState DisplayState
        {
            get
            {
                if (_displayState == null) RefreshDisplayState();
                return _displayState;
            }
        }

        public bool RequestHandsetDown
        {
            get => _requestHandsetDown;
            set => SetProperty(ref _requestHandsetDown, value);
        }

        public string RequestHandsetDownText
        {
            get => _requestHandsetDownText;
            set => SetProperty(ref _requestHandsetDownText, value);
        }

        public bool ResidentActivationInProgress
        {
            get => _residentActivationInProgress;
            private set => SetProperty(ref _residentActivationInProgress, value);
        }

        public bool ShowUnRecognizedKeyMessage
        {
            get => _showUnRecognizedKeyMessage;
            set => SetProperty(ref _showUnRecognizedKeyMessage, value);
        }

        public bool ShowPhoneBookNoKeyMessage
        {
            get => _showPhoneBookNoKeyMessage;
            set => SetProperty(ref _showPhoneBookNoKeyMessage, value);
        }

        public bool ShowMemoryAlbumNoKeyMessage
        {
            get => _showMemoryAlbumNoKeyMessage;
            set => SetProperty(ref _showMemoryAlbumNoKeyMessage, value);
        }

        public bool KioskIsOffline
        {
            get => _kioskIsOffline;
            private set => SetProperty(ref _kioskIsOffline, value);
        }

        /// <summary>
        /// Takes the state from the main region's context and copies the kiosk's flags from it.
        /// </summary>
        public void RefreshDisplayState()
        {
            if (RegionManager == null || !RegionManager.Regions.ContainsRegionWithName(MainRegionName)) return;

            _displayState = RegionManager.Regions[MainRegionName].Context as IGenieDisplayState;
            if (_displayState?.Kiosk == null) return;

            ResidentActivationInProgress = _displayState.Kiosk.IsActivating;
            ShowUnRecognizedKeyMessage = _displayState.Kiosk.UnrecognizedKeyCardId;
            ShowPhoneBookNoKeyMessage = _displayState.Kiosk.PhoneBookRequestWithoutActivation;
            ShowMemoryAlbumNoKeyMessage = _displayState.Kiosk.MemoryAlbumRequestWithoutActivation;
            KioskIsOffline = _displayState.Kiosk.IsOffline;
        }

        public Logger GetLogger() => LogManager.GetLogger(GetType().FullName);

        /// <summary>
        /// The kiosk views' text for a key, from the embedded kiosk language file; "" when the key
        /// is unknown.
        /// </summary>
        public string GetTextForExpressionKey(string key)
        {
            if (_kioskLanguage == null)
            {
                var stream = Assembly.GetAssembly(typeof(LanguageCommonViewModel)).GetManifestResourceStream(KioskLanguageResource);
                if (stream == null)
                {
                    GetLogger().Error("The kiosk language resource is not embedded: " + KioskLanguageResource);
                    return string.Empty;
                }

                var document = new XmlDocument();
                document.Load(stream);
                var language = new UILanguageDefn();
                language.LoadLanguageData(document.DocumentElement);
                _kioskLanguage = language;
            }

            return string.IsNullOrEmpty(key) ? string.Empty : _kioskLanguage.GetTextValue(key);
        }

        /// <summary>
        /// Shows an informational message (activating, unrecognized key, no key for the phone book
        /// or the albums) for a few seconds, then clears the key notices. A restart begins the
        /// time again.
        /// </summary>
        public void StartInformationalMessageTimer()
        {
            if (_informationalMessageTimer == null)
            {
                _informationalMessageTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(InformationalMessageSeconds) };
                _informationalMessageTimer.Tick += (sender, e) =>
                {
                    StopInformationalMessageTimer();
                    ShowUnRecognizedKeyMessage = false;
                    ShowPhoneBookNoKeyMessage = false;
                    ShowMemoryAlbumNoKeyMessage = false;
                };
            }

            _informationalMessageTimer.Stop();
            _informationalMessageTimer.Start();
        }

        public void StopInformationalMessageTimer()
        {
            _informationalMessageTimer?.Stop();
        }

        /// <summary>
        /// Tells the state machine service about the media on screen. The data goes as text (a
        /// position, a file path), never as the object itself.
        /// </summary>
        public void SendSmsMediaStatusMessage(MediaStatusType status, object data)
        {
            try
            {
                if (_mediaStatusQueue == null)
                {
                    _mediaStatusQueue = new CustomMessageQueue(new CustomMessageQueueArgs { QueueName = MessageQueueType.DisplayMediaStatus });
                }

                _mediaStatusQueue.Send(JsonSerializer.Serialize(new DisplayMediaStatusMessage { Status = status, MediaStatusData = data?.ToString() }));
            }
            catch (Exception e)
            {
                GetLogger().Error(e, $"Failed to send the media status {status}.");
            }
        }
    }
}
