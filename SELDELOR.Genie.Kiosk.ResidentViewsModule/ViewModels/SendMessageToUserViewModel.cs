using System;
using System.Linq;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.VoiceRecorder;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared;
using Prism;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// Records a voice message for the phone book's selected person while the handset is up. When
    /// the view is left (the handset is put down) the recording is saved and its WAV file is
    /// reported as ResidentMessageSent; the state machine service converts and uploads it.
    /// </summary>
    public class SendMessageToUserViewModel : ResidentViewModelBase, IView, IActiveAware
    {
        public const string ViewName = "SendMessageToUserView";
        private readonly IGenieVoiceRecorder _voiceRecorder;
        private string _userName;
        private bool _isRecording;
        private bool _isActive;

        public SendMessageToUserViewModel(IRegionManager regionManager, IGenieVoiceRecorder voiceRecorder) : base(regionManager)
        {
            _voiceRecorder = voiceRecorder;
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public bool IsRecording
        {
            get => _isRecording;
            set => SetProperty(ref _isRecording, value);
        }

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
            add { }
            remove { }
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        public void Activated()
        {
            var sendMessageToUser = DisplayState?.Resident?.SendMessageToUser;
            if (sendMessageToUser == null)
                return;

            var user = DisplayState.Resident.Users.FirstOrDefault(u => u.Id == sendMessageToUser.UserId);
            UserName = user?.NickName ?? user?.Name;

            // A state that comes while recording (the handset's own report) keeps the recording.
            if (IsRecording)
                return;

            _voiceRecorder.NewRecordingSession();
            _voiceRecorder.StartRecording();
            IsRecording = true;
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
            if (!IsRecording)
                return;

            IsRecording = false;
            var wavFile = _voiceRecorder.StopRecordingAndCreateWavFile();
            if (string.IsNullOrEmpty(wavFile) || wavFile == "TOO SHORT")
            {
                GetLogger().Warn($"No voice message for {UserName} was sent: {wavFile ?? "the recording failed"}.");
                return;
            }

            SendSmsMediaStatusMessage(MediaStatusType.ResidentMessageSent, wavFile);
        }
    }
}
