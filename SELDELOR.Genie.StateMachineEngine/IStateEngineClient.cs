/*
 * The state machine's surface toward its host: the current display state to send, a bootstrap
 * event, input entry points for key card, handset, button and media status, the switch to ambient
 * mode, and resuming an activation after a bootstrap.
 */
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
}
