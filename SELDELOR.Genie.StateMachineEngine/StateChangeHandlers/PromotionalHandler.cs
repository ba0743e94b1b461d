/*
 * Plays the kiosk's promotional videos one after another in info mode. Entering selects the first
 * item, or goes to Genie info when there are none. The handset going off or on hook plays or
 * pauses the selected item. Media status messages received as special actions pause the item, or,
 * when it ends, move the selection to the next item and return to Genie info after the last. The
 * selected item is tracked only through IsSelected flags, which SetSelectedMedia rewrites across
 * the whole list.
 */
using System;
using System.Linq;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class PromotionalHandler : StateChangeHandlerBase
    {
        public PromotionalHandler(IApiRequest apiRequest)
        {
            HandlerForState = DisplayStateType.Promotional;
            ApiRequest = apiRequest;
        }

        private static void SetSelectedMedia(GenieInfoMediaBlobState selectedMedia)
        {
            foreach (var kmb in CurrentState.Kiosk.GeniePromotionalMedia)
            {
                // Only items whose content type contains mp4 can be selected, and blob names are
                // compared ignoring case. If the given item is not mp4, nothing ends up selected
                // and HandleUserAction then returns false.
                kmb.IsSelected = kmb.ContentType.Contains("mp4") && kmb.BlobName.Equals(selectedMedia.BlobName, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;

            SetDisplayModeAndState(KioskModeType.Info, DisplayStateType.Promotional);

            if (!CurrentState.Kiosk.GeniePromotionalMedia.Any())
            {
                // CurrentState.State was just set to Promotional, and that becomes the source
                // recorded by Genie info.
                return TransferControlToGenieInfo(CurrentState.State);
            }

            // The action passed in is not applied; entry always restarts from the first item.
            SetSelectedMedia(CurrentState.Kiosk.GeniePromotionalMedia[0]);

            return true;
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            SetDisplayModeAndState(KioskModeType.Info, DisplayStateType.Promotional);

            var promotionalMedia = CurrentState.Kiosk.GeniePromotionalMedia.FirstOrDefault(v => v.IsSelected);

            // With no selected item, every action, including the manual button, is refused.
            if (promotionalMedia == null)
            {
                return false;
            }

            switch (userActionType)
            {
                case UserActionType.PhoneOffHook:
                    // Off hook marks the item playing and on hook marks it paused; only the status
                    // field changes.
                    promotionalMedia.MediaPlayerStatus = MediaStatusType.Playing;
                    return true;
                case UserActionType.PhoneOnHook:
                    promotionalMedia.MediaPlayerStatus = MediaStatusType.Paused;
                    return true;
                case UserActionType.ManualButtonPressed:

                    // Should NOT transfer if Do Not Disturb mode is activated.
                    if (CurrentState.HandsetStatus == HandsetStatusType.DoNotDisturb)
                    {
                        return false;
                    }

                    return TransferControlToGenieInfo(CurrentState.State);
            }

            return false;
        }

        public override void HandleSpecialAction(SpecialActionType actionType, object actionData = null)
        {
            var message = actionData as DisplayMediaStatusMessage;

            if (message == null)
            {
                return;
            }

            var promotionalMedia = CurrentState.Kiosk.GeniePromotionalMedia.FirstOrDefault(v => v.IsSelected);

            if (promotionalMedia == null)
            {
                return;
            }

            // Statuses other than Paused and Ended are ignored here.
            switch (message.Status)
            {
                case MediaStatusType.Paused:
                    promotionalMedia.MediaPlayerStatus = MediaStatusType.Paused;
                    break;
                case MediaStatusType.Ended:

                    // If this is the last media item, transfer back to Info mode.
                    if (CurrentState.Kiosk.GeniePromotionalMedia.Last() == promotionalMedia)
                    {
                        TransferControlToGenieInfo(CurrentState.State);
                        break;
                    }

                    // Example: with three items and index 0 ending, index 1 is selected; if that
                    // next item is not mp4, nothing stays selected and later messages are dropped.
                    var indexOfNextMediaItem = CurrentState.Kiosk.GeniePromotionalMedia.IndexOf(promotionalMedia) + 1;
                    SetSelectedMedia(CurrentState.Kiosk.GeniePromotionalMedia[indexOfNextMediaItem]);

                    break;
            }
        }
    }
}
