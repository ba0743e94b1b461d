using System;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine
{
    /// <summary>
    /// The state machine as its host (SMSShared) drives it.
    /// </summary>
    public interface IStateEngineClient
    {
        IGenieDisplayState CurrentDisplayState { get; }
        event EventHandler BootstrapEvent;
        void AutoActivateAfterBootstrapped(BootstrapEventArgs bootstrapEventArgs);
        void ChangeStateToAmbientMode();
        void KeyInserted(int keyId, bool isManagerKey = false);
        void KeyRemoved(int keyId, bool isManagerKey = false);
        void ProcessHandsetStateChange(HandsetStatusType handsetStatusType);
        void ProcessButtonAction(int buttonId, bool buttonState);
        void ProcessMediaStatusChange(DisplayMediaStatusMessage displayMediaStatusMessage);
    }

    /// <summary>
    /// Why the kiosk is bootstrapped again: the key card whose activation resumes afterwards.
    /// </summary>
    public class BootstrapEventArgs : EventArgs
    {
        public int ActivateKeyCardId { get; set; }
        public bool KioskManagerActivation { get; set; }
    }

    /// <summary>
    /// What a resident's activation brings from the Hub, converted to display state.
    /// </summary>
    public class ResidentActivationState
    {
        public bool ResidentActivated { get; set; }
        public System.Collections.Generic.List<ResidentMessageState> Messages { get; set; }
        public System.Collections.Generic.List<ResidentUserState> Users { get; set; }
        public System.Collections.Generic.List<string> PhoneBookUserIds { get; set; }
        public MemoryAlbumCollectionState Playlists { get; set; }
    }
}
