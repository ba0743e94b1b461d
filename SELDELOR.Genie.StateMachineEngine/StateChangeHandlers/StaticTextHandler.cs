/*
 * Shows a queued list of static text pages and decides where to go after the last one.
 * TransferFromHandler records the origin and switches the display. Each Next advances
 * StaticTextViewer.CurrentIndex, and once the index passes the end, control moves to the screen
 * named by NextDisplayStateType, falling back to the welcome screen. Call and MemoryAlbums leave
 * the pages at once.
 */
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class StaticTextHandler : StateChangeHandlerBase
    {
        public StaticTextHandler(IApiRequest apiRequest)
        {
            StateChangeHandlerBase.ApiRequest = apiRequest;
            HandlerForState = DisplayStateType.StaticTextView;
        }

        #region "StateChangeHandlerBase implementation"

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.None)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            SetDisplayModeAndState(KioskModeType.Default, DisplayStateType.StaticTextView);
            return true;
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            switch (userActionType)
            {
                case UserActionType.Next:
                    // While the handset is connected, Next is ignored and the index does not move.
                    if (CurrentState.HandsetStatus == HandsetStatusType.Connected)
                    {
                        return false;
                    }
                    // Incremented before the check. Example: with two pages at index 1, it becomes
                    // 2, which is not below Count 2, so control moves on.
                    CurrentState.Resident.StaticTextViewer.CurrentIndex++;
                    if (CurrentState.Resident.StaticTextViewer.CurrentIndex < CurrentState.Resident.StaticTextViewer.TextTypes.Count) return true;
                    // end of messages partner initiated such as call request
                    if (CurrentState.Resident.StaticTextViewer.CurrentIndex >= CurrentState.Resident.StaticTextViewer.TextTypes.Count)
                    {
                        // Any value other than these three leads to the welcome screen.
                        switch (CurrentState.Resident.StaticTextViewer.NextDisplayStateType)
                        {
                            case DisplayStateType.PhoneBookWelcome:
                                return TransferControlToPhoneBook(HandlerForState);
                            case DisplayStateType.MemoryAlbumsWelcome:
                                return TransferControlToMemoryAlbums(HandlerForState, UserActionType.MemoryAlbums);
                            case DisplayStateType.MemoryAlbumsMediaItems:
                                return TransferControlToMemoryAlbumMediaItems(HandlerForState);
                            default:
                                return TransferControlToWelcome(HandlerForState);
                        }
                    }
                    return true;
                case UserActionType.Call:
                    return TransferControlToPhoneBook(HandlerForState);
                case UserActionType.MemoryAlbums:
                    return TransferControlToMemoryAlbums(HandlerForState, UserActionType.MemoryAlbums);
                // Up and Down are accepted without changing state; any unlisted action returns
                // false.
                case UserActionType.Up: // TV Only
                    return true;
                case UserActionType.Down: // TV Only
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }
}
