/*
 * Runs the Genie manuals list in Info mode over Kiosk.GenieManualMedia, whose IsSelected flags
 * carry the cursor between calls.
 */
using System.Linq;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    /// <summary>
    /// The list of Genie manuals, one selected at a time. Next selects the next manual (wrapping
    /// round), Go opens the selected manual and the info button returns to the info view.
    /// </summary>
    public class GenieInfoManualsHandler : StateChangeHandlerBase
    {
        public GenieInfoManualsHandler(IApiRequest apiRequest)
        {
            HandlerForState = DisplayStateType.GenieInfoManualsState;
            ApiRequest = apiRequest;
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            var manuals = CurrentState.Kiosk.GenieManualMedia;
            // Keeps exactly one manual selected: none or several selected resets to the first,
            // while a single existing selection survives re-entry.
            if (manuals.Count(m => m.IsSelected) != 1)
            {
                Select(0);
            }

            SetDisplayModeAndState(KioskModeType.Info, DisplayStateType.GenieInfoManualsState);
            return true;
        }

        /// <summary>
        /// Clears every flag except the one at index, so an index past the end leaves nothing
        /// selected.
        /// </summary>
        private static void Select(int index)
        {
            var manuals = CurrentState.Kiosk.GenieManualMedia;
            for (var i = 0; i < manuals.Count; i++)
            {
                manuals[i].IsSelected = i == index;
            }
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            // Mode and state are set again on every action, including actions rejected below.
            SetDisplayModeAndState(KioskModeType.Info, DisplayStateType.GenieInfoManualsState);
            // In do-not-disturb only handset changes are accepted; every other action returns
            // false.
            if (CurrentState.HandsetStatus == HandsetStatusType.DoNotDisturb &&
                userActionType != UserActionType.PhoneOffHook && userActionType != UserActionType.PhoneOnHook)
            {
                return false;
            }

            switch (userActionType)
            {
                case UserActionType.Next:
                    var manuals = CurrentState.Kiosk.GenieManualMedia;
                    // FindIndex gives -1 when nothing is selected, so the first manual is chosen;
                    // with 3 manuals and index 2 selected, (2+1)%3 = 0 wraps back to the first.
                    Select((manuals.FindIndex(m => m.IsSelected) + 1) % manuals.Count);
                    return true;
                case UserActionType.ListenButtonPressed:
                    // Go hands over to the single-manual handler, passing this state as the one it
                    // came from.
                    return new GenieInfoManualMediaItemHandler().TransferFromHandler(HandlerForState);
                case UserActionType.ManualButtonPressed:
                    return TransferControlToGenieInfo(HandlerForState);
                case UserActionType.PhoneOffHook:
                case UserActionType.PhoneOnHook:
                    return true;
                default:
                    return false;
            }
        }
    }
}
