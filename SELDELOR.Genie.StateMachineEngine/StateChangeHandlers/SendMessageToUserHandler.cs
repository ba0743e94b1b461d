using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    /// <summary>
    /// Recording a voice message to SendMessageToUser.UserId while the handset is up. The display
    /// records and sends the recording as a ResidentMessageSent media status; hanging up returns
    /// to the phone book.
    /// </summary>
    public class SendMessageToUserHandler : StateChangeHandlerBase
    {
        public SendMessageToUserHandler()
        {
            HandlerForState = DisplayStateType.SendMessageToUserState;
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            CurrentState.Resident.SendMessageToUser.IsSent = false;
            SetDisplayModeAndState(KioskModeType.Resident, DisplayStateType.SendMessageToUserState);
            return true;
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            switch (userActionType)
            {
                case UserActionType.RecordVoiceStart:
                case UserActionType.PhoneOffHook:
                    return true;
                case UserActionType.PhoneOnHook:
                    return TransferControlToPhoneBook(HandlerForState);
                default:
                    return false;
            }
        }
    }
}
