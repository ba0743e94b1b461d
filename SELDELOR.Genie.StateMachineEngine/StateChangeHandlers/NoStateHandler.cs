/*
 * Fallback handler that ignores the incoming action and data, puts the kiosk into fallow mode on
 * the ambient state and always reports success.
 */
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class NoStateHandler : StateChangeHandlerBase
    {
        public NoStateHandler()
        {
            HandlerForState = DisplayStateType.NoState;
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            return HandleUserAction(userActionType);
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            // Sets the mode and state directly; no AmbientHandler is created, so its action switch
            // does not run.
            CurrentState.Kiosk.Mode = KioskModeType.Fallow;
            CurrentState.State = DisplayStateType.Ambient;
            return true;
        }
    }
}
