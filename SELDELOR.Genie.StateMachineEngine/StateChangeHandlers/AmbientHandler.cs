/*
 * Handles the idle ambient screen. Every user action first resets the kiosk to fallow mode on the
 * ambient state. The action then either records the handset status or hands control to another
 * handler. A resident card with a ResidentState payload stores that resident and starts the
 * welcome handler. The manual button opens Genie info, and any action not listed falls through to
 * the promotional handler. TransferFromHandler records where control came from and runs the given
 * action through the same switch.
 */
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class AmbientHandler : StateChangeHandlerBase
    {
        public AmbientHandler(IApiRequest apiRequest)
        {
            HandlerForState = DisplayStateType.Ambient;
            ApiRequest = apiRequest;
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            return HandleUserAction(userActionType);
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            // Runs before the switch, so actions that transfer away also start from
            // fallow/ambient; the next handler then overwrites the mode and state.
            SetDisplayModeAndState(KioskModeType.Fallow, DisplayStateType.Ambient);
            switch (userActionType)
            {
                case UserActionType.NoAction:
                    return true;

                case UserActionType.ResidentCard:
                    // The check is for the exact type, so a subclass of ResidentState or a null
                    // payload is rejected; the method then returns false with the screen still
                    // ambient.
                    if (actionData != null && actionData.GetType() == typeof(ResidentState))
                    {
                        LogDebug("Leaving Ambient mode. Transferring to Resident mode.");
                        CurrentState.Resident = (ResidentState)actionData;
                        // CurrentState.State was just set to Ambient above, so the welcome handler
                        // sees Ambient as its source.
                        return new WelcomeHandler(ApiRequest).TransferFromHandler(CurrentState.State, UserActionType.ResidentCard);
                    }
                    break;
                case UserActionType.PhoneOffHook:
                    // Other handlers read DoNotDisturb to refuse button-driven transfers while the
                    // handset is lifted.
                    CurrentState.HandsetStatus = HandsetStatusType.DoNotDisturb;
                    return true;
                case UserActionType.PhoneOnHook:
                    CurrentState.HandsetStatus = HandsetStatusType.Portal;

                    return true;
                case UserActionType.ManualButtonPressed:
                    LogDebug("Leaving Ambient mode. Transferring to Genie Kiosk Manager Info mode.");
                    return new GenieInfoHandler(ApiRequest).TransferFromHandler(HandlerForState);
                // Leave ambient mode if it is a keypad button
                default:
                    LogDebug("Leaving Ambient mode. Transferring to Promotional mode.");
                    return new PromotionalHandler(ApiRequest).TransferFromHandler(HandlerForState);
            }
            return false;
        }
    }
}
