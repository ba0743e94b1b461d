/*
 * Plays a single manual from the kiosk's manual media list and keeps exactly one manual marked as
 * selected. The constructor captures the manual selected at that moment. HandleUserAction works
 * only while that captured object is still in the list, and the listen button returns to the
 * manuals list. Media player status messages that arrive as special actions are written onto
 * whichever manual is currently selected. When playback has ended, that manual is also flagged for
 * a replay prompt.
 */
using System.Linq;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;
using NLog;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class GenieInfoManualMediaItemHandler : StateChangeHandlerBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly GenieInfoMediaBlobState _selectedManual;

        public GenieInfoManualMediaItemHandler()
        {
            HandlerForState = DisplayStateType.InfoManualMediaItem;
            // Captured once at construction and null when nothing is selected yet; a selection
            // forced later by TransferFromHandler does not update it.
            _selectedManual = CurrentState.Kiosk.GenieManualMedia.FirstOrDefault(m => m.IsSelected);
        }

        /// <summary>
        /// Found by reference, so it yields -1 when the captured manual is null or no longer in the
        /// list, and HandleUserAction then refuses every action.
        /// </summary>
        private int SelectedMemoryAlbumIndex => CurrentState.Kiosk.GenieManualMedia.FindIndex(x => x == _selectedManual);

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            // Checked before the display is switched, so an empty list leaves the previous mode
            // and state untouched.
            if (!CurrentState.Kiosk.GenieManualMedia.Any())
            {
                Logger.Error("GenieInfoManualMediaItemHandler.TransferFromHandler(): there are no manuals so how the hell did we end up in here?!");
                return false;
            }

            SetDisplayModeAndState(KioskModeType.Info, DisplayStateType.InfoManualMediaItem);

            var selectedMediaCount = CurrentState.Kiosk.GenieManualMedia.Count(m => m.IsSelected);

            if (selectedMediaCount == 1)
            {
                return true;
            }

            // Covers both zero and several selections; for example, three selected manuals end
            // with only index 0 selected. The empty case was rejected above, so index 0 exists.
            Logger.Warn($"Exactly 1 manual should be selected, and there are {selectedMediaCount} selected. Forcing the first one to be selected.");
            foreach (var manual in CurrentState.Kiosk.GenieManualMedia)
            {
                manual.IsSelected = false;
            }

            CurrentState.Kiosk.GenieManualMedia[0].IsSelected = true;
            return true;
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            if (SelectedMemoryAlbumIndex < 0)
            {
                return false;
            }

            if (userActionType == UserActionType.ListenButtonPressed)
            {
                return TransferControlToInfoManuals(HandlerForState);
            }

            Logger.Warn($"GenieInfoManualMediaItemHandler.HandleUserAction() Unhandled user action type: {userActionType}");
            return false;
        }

        public override void HandleSpecialAction(SpecialActionType actionType, object actionData = null)
        {
            // Payloads that are not a status message, including null, are ignored; the action type
            // itself is never inspected.
            if (!(actionData is DisplayMediaStatusMessage message))
            {
                return;
            }

            var manual = CurrentState.Kiosk.GenieManualMedia.FirstOrDefault(a => a.IsSelected);

            if (manual == null)
            {
                return;
            }

            manual.MediaPlayerStatus = message.Status;
            // Any status other than Ended resets this to false, so the replay prompt stays only
            // while the last status received is Ended.
            manual.AskToReplayMedia = message.Status == MediaStatusType.Ended;
        }
    }
}
