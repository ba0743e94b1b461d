/*
 * Shows the Genie info screen in info mode and routes its buttons. The manual button goes to the
 * manuals view through the base helper, and the listen button returns to ambient. Handset changes
 * are accepted with no effect. Both button transfers are refused while the handset status is
 * DoNotDisturb, which the ambient handler sets when the phone goes off hook.
 */
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class GenieInfoHandler : StateChangeHandlerBase
    {
        public GenieInfoHandler(IApiRequest apiRequest)
        {
            HandlerForState = DisplayStateType.GenieInfo;
            ApiRequest = apiRequest;
        }

        /// <summary>
        /// Unlike the ambient handler, this ignores the action passed in; arriving here only sets
        /// the display and reports success.
        /// </summary>
        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;

            SetDisplayModeAndState(KioskModeType.Info, DisplayStateType.GenieInfo);

            return true;
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            // Reapplied on every action, so the state is Info/GenieInfo even when the action is
            // refused or unknown.
            SetDisplayModeAndState(KioskModeType.Info, DisplayStateType.GenieInfo);

            switch (userActionType)
            {
                case UserActionType.ManualButtonPressed:
                {
                    if (CurrentState.HandsetStatus == HandsetStatusType.DoNotDisturb)
                    {
                        // Should NOT transfer if Do Not Disturb mode is activated.
                        return false;
                    }

                    return TransferControlToInfoManuals(HandlerForState);
                }
                case UserActionType.ListenButtonPressed:
                {
                    if (CurrentState.HandsetStatus == HandsetStatusType.DoNotDisturb)
                    {
                        // Should NOT transfer if Do Not Disturb mode is activated.
                        return false;
                    }

                    return new AmbientHandler(ApiRequest).TransferFromHandler(HandlerForState);
                }

                case UserActionType.PhoneOffHook:
                    return true;

                case UserActionType.PhoneOnHook:
                    return true;

                // Any other action, including a resident card, is rejected with false and the
                // screen stays on Genie info.
                default:
                    return false;
            }
        }
    }
}
