/*
 * Entry and both forward actions read NewResidentMessages, so the summary and the viewer's list
 * cover the same messages as long as that set does not change between the calls.
 */
using System.Linq;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    /// <summary>
    /// Sums up the resident's new messages by sender. Go or Next shows them, oldest first; after
    /// the last one the message viewer goes on to the new memory album items or home.
    /// </summary>
    public class NewMessageSummaryHandler : StateChangeHandlerBase
    {
        public NewMessageSummaryHandler(IApiRequest apiRequest)
        {
            HandlerForState = DisplayStateType.NewMessagesState;
            ApiRequest = apiRequest;
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            // Rebuilt on every entry, with one row per sender in order of first appearance; a
            // sender with three new messages gets a count of 3 and three icons, repeats included.
            CurrentState.Resident.NewMessagesSummary.Users = NewResidentMessages
                .GroupBy(m => m.UserId)
                .Select(g => new NewMessagesSummaryUserState
                {
                    UserId = g.Key,
                    NewMessageCount = g.Count(),
                    Icons = g.Select(m => m.MessageContent.ToString()).ToList()
                }).ToList();
            SetDisplayModeAndState(KioskModeType.Resident, DisplayStateType.NewMessagesState);
            return true;
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            switch (userActionType)
            {
                case UserActionType.Next:
                case UserActionType.ListenButtonPressed:
                    // Viewer order is by CreateDate, oldest first, across all senders rather than
                    // by the summary's grouping.
                    CurrentState.Resident.MessageViewer.OrderedMessageIds = NewResidentMessages.OrderBy(m => m.CreateDate).Select(m => m.Id).ToList();
                    // This handler sets MemoryAlbumViewer where the phone book sets
                    // PhoneBookViewer, which tells the viewer's two callers apart.
                    CurrentState.Resident.MessageViewer.PreviousDisplayState = DisplayStateType.MemoryAlbumViewer;
                    return TransferControlToUserMessages(HandlerForState);
                case UserActionType.PhoneOffHook:
                case UserActionType.PhoneOnHook:
                    return true;
                default:
                    return false;
            }
        }
    }
}
