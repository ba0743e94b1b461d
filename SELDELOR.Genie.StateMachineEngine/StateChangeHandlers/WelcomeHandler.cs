using System.Collections.Generic;
using System.Linq;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    /// <summary>
    /// The resident's home screen, shown when a resident is activated and at the end of a static
    /// text sequence. Go or Next moves on to what is new: the new messages, else the new memory
    /// album items, else the phone book.
    /// </summary>
    public class WelcomeHandler : StateChangeHandlerBase
    {
        public WelcomeHandler(IApiRequest apiRequest)
        {
            HandlerForState = DisplayStateType.WelcomeState;
            ApiRequest = apiRequest;
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            // Reaching the welcome completes an activation.
            CurrentState.Kiosk.IsActivating = false;
            SetDisplayModeAndState(KioskModeType.Resident, DisplayStateType.WelcomeState);
            return true;
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            switch (userActionType)
            {
                case UserActionType.Next:
                case UserActionType.ListenButtonPressed:
                    if (NewResidentMessages.Any())
                    {
                        return new NewMessageSummaryHandler(ApiRequest).TransferFromHandler(HandlerForState);
                    }

                    if (HasNewMemoryAlbumItems())
                    {
                        return TransferControlToStaticTextView(new List<StaticTextAndHeaderState>
                        {
                            new StaticTextAndHeaderState
                            {
                                HeaderType = DisplayStateType.Albums,
                                StaticText = StaticTextType.NewMemoryAlbumItems,
                                ShowHiResidentName = true
                            }
                        }, DisplayStateType.MemoryAlbumsMediaItems);
                    }

                    return TransferControlToPhoneBook(HandlerForState);
                case UserActionType.PhoneOffHook:
                case UserActionType.PhoneOnHook:
                    return true;
                default:
                    return false;
            }
        }
    }
}
