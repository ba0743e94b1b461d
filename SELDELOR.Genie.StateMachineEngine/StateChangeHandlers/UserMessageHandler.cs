using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    /// <summary>
    /// Handles the resident message viewer state: steps through OrderedMessageIds, drives
    /// play/pause of audio and video messages, and at the end of the list hands control back to the
    /// memory albums or the phone book.
    /// </summary>
    public class UserMessageHandler : StateChangeHandlerBase
    {
        #region Member variables

        /// <summary>
        /// Static, so every handler instance shares the value read by the most recently constructed
        /// one; it stays false unless the config key is present.
        /// </summary>
        private static bool _markMessagesAsOpened;

        #endregion

        #region Constructor

        public UserMessageHandler(IApiRequest apiRequest)
        {
            // set up all the fields...
            ApiRequest = apiRequest;
            HandlerForState = DisplayStateType.ResidentMessageViewer;

            var markMessagesAsOpened = ConfigurationManager.AppSettings["MarkMessagesAsOpened"];

            if (markMessagesAsOpened != null)
            {
                // bool.Parse accepts only "true" or "false" in any case and throws FormatException
                // on anything else, so a bad config value fails the constructor.
                _markMessagesAsOpened = bool.Parse(markMessagesAsOpened);
            }
        }

        #endregion

        #region Private methods

        private static void ClearPlayState()
        {
            CurrentState.Resident.MessageViewer.AskToReplayMedia = false;
            CurrentState.Resident.MessageViewer.SelectedMessageMediaStatus = MediaStatusType.None;
        }

        private static int CountNewMemoryAlbumItems()
        {
            return CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums
                .Select(m => m.AlbumMediaItems)
                .Select(itemList => itemList.Count(i => i.IsNew)).Sum();
        }

        /// <summary>
        /// Moves SelectedMessageId to the next id in OrderedMessageIds, or transfers control away
        /// when the end is reached. Any exception is logged and reported as false rather than
        /// thrown to the caller.
        /// </summary>
        private bool ViewNextMessage()
        {
            try
            {
                // First, find the index into the ordered list of message Ids
                if (CurrentState.Resident.MessageViewer.SelectedMessageId <= 0)
                {
                    // The id is 0 so this must be the first time
                    // in this display state method here so we'll
                    // just select the first Id in the list.
                    
                    CurrentState.Resident.MessageViewer.SelectedMessageId = CurrentState.Resident.MessageViewer.OrderedMessageIds[0];
                }
                else
                {
                    // Find the current index...
                    var nextId = CurrentState.Resident.MessageViewer.OrderedMessageIds
                        .FindIndex(x => x == CurrentState.Resident.MessageViewer.SelectedMessageId);
                    // The selected id must be in the ordered list; otherwise there is no position
                    // to advance from, and the exception lands in the catch below.
                    if (nextId < 0)
                    {
                        throw new ApplicationException(
                            $"While attempting to select the next message, the index of the currently selected message Id {CurrentState.Resident.MessageViewer.SelectedMessageId} was not found!");
                    }

                    // If there's another one to view...
                    if (++nextId >= CurrentState.Resident.MessageViewer.OrderedMessageIds.Count)
                    {
                        // Make sure we don't transfer back and forth between another
                        // view after we get to the end of the users and messages...

                        switch (CurrentState.Resident.MessageViewer.PreviousDisplayState)
                        {
                            // Both album viewers share this exit. Which header and next state are
                            // used depends only on whether any album item is still flagged new.
                            case DisplayStateType.MemoryAlbumMediaViewer:
                            case DisplayStateType.MemoryAlbumViewer:
                                // Transfer back to the memory albums
                                // determine if we show there's new memory items just a few seconds or just back to the album list.
                                if (CountNewMemoryAlbumItems() > 0)
                                {
                                    // There are new items, show the new memory items
                                    // message for just a few seconds or until the user hits a button.
                                    TransferControlToStaticTextView(new List<StaticTextAndHeaderState>()
                                    {
                                        new StaticTextAndHeaderState()
                                        {
                                            HeaderType = DisplayStateType.MemoryAlbumTransferViewer,
                                            StaticText = StaticTextType.NewMemoryAlbumItems,
                                            ShowHiResidentName = true
                                        }
                                    }, DisplayStateType.MemoryAlbumsViewer);
                                }
                                else
                                {
                                    // No new memory items, go back to the phone book...
                                    TransferControlToStaticTextView(new List<StaticTextAndHeaderState>()
                                    {
                                        new StaticTextAndHeaderState()
                                        {
                                            HeaderType = DisplayStateType.PhoneBookViewer,
                                            StaticText = StaticTextType.NoNewSoGoingBackToHomeScreen,
                                            ShowHiResidentName = false
                                        }
                                    }, DisplayStateType.PhoneBookViewer);
                                }

                                // Returning here skips the mark-as-opened call below, because no
                                // new message was selected.
                                return true;
                            // With any other previous state the switch falls through, and the
                            // index lookup below runs one past the end of the list, so that
                            // exception is caught and reported as false.
                            case DisplayStateType.PhoneBookViewer:
                                // Transfer back to the phone book which handles
                                // a static text display if there are no active
                                // phone calls (Audio or Video)
                                return TransferControlToPhoneBook(HandlerForState);
                        }
                    }

                    CurrentState.Resident.MessageViewer.SelectedMessageId = CurrentState.Resident.MessageViewer.OrderedMessageIds[nextId];
                }

                // At this point, we have our new current index into the ordered list of message Ids...
                // send the status message that the new message is opened!

                if (_markMessagesAsOpened)
                {
                    // Runs both for the first message and for each later one; only the id just
                    // selected is marked.
                    ApiRequest.MarkMessageAsOpened(CurrentState.Resident.MessageViewer.SelectedMessageId);
                }
                else
                {
                    // config does not allow us to mark the message as opened...
                    LogInfo(
                        $"Open date for message Id {CurrentState.Resident.MessageViewer.SelectedMessageId} is not logged. Config value [MarkMessagesAsOpened] is false.");
                }

                return true;
            }
            catch (Exception ex)
            {
                LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Advances the media state of the selected audio or video message: Paused and Playing
        /// toggle, Complete clears the replay prompt and status to None. It returns false for other
        /// content types, for a missing message, or for a status of None.
        /// </summary>
        private static bool NextButtonPushed()
        {
            var selectedMessage = CurrentState.Resident.Messages.FirstOrDefault(m =>
                m.Id == CurrentState.Resident.MessageViewer.SelectedMessageId);

            if (selectedMessage == null)
            {
                return false;
            }

            var contentType = selectedMessage.MessageContent;

            if (contentType == ResidentMediaContentType.Audio ||
                contentType == ResidentMediaContentType.Video)
            {
                switch (CurrentState.Resident.MessageViewer.SelectedMessageMediaStatus)
                {
                    // Complete goes to None rather than Paused, so a second press while still on
                    // None is ignored by the default branch.
                    case MediaStatusType.Complete:
                        // Set the message state to clear the user prompt?
                        ClearPlayState();
                        break;
                    case MediaStatusType.Paused:
                        CurrentState.Resident.MessageViewer.SelectedMessageMediaStatus = MediaStatusType.Playing;
                        break;
                    case MediaStatusType.Playing:
                        CurrentState.Resident.MessageViewer.SelectedMessageMediaStatus = MediaStatusType.Paused;
                        break;
                    default:
                        // Ignore all other states.
                        return false;
                }

                return true;
            }

            // Ignore this event...
            return false;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Takes the media progress reported by the display. Any payload that is not a
        /// DisplayMediaStatusMessage is ignored, whatever the action type.
        /// </summary>
        public override void HandleSpecialAction(SpecialActionType actionType, object actionData = null)
        {
            // only one expected type
            if (!(actionData is DisplayMediaStatusMessage mediaStatusMessage))
            {
                return;
            }

            var selectedMessage = CurrentState.Resident.Messages
                .FirstOrDefault(m =>
                    m.Id ==
                    CurrentState.Resident.MessageViewer.SelectedMessageId);
            if (selectedMessage == null)
            {
                return;
            }
            
            CurrentState.Resident.MessageViewer.SelectedMessageMediaStatus = mediaStatusMessage.Status;
            // The replay prompt is shown only while the media reports Complete; any other status
            // clears it.
            CurrentState.Resident.MessageViewer.AskToReplayMedia = mediaStatusMessage.Status == MediaStatusType.Complete;
        }

        /// <summary>
        /// Entry into this state. It sets the mode and state even when there are no messages, and
        /// returns false in that case.
        /// </summary>
        public override bool TransferFromHandler(DisplayStateType fromHandler,
            UserActionType userActionType = UserActionType.None)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            SetDisplayModeAndState(KioskModeType.Resident, DisplayStateType.ResidentMessageViewer);

            ClearPlayState();

            // Reset this for the next user we send a message to...
            CurrentState.Resident.SendMessageToUser.IsSent = false;

            if (CurrentState.Resident.MessageViewer.OrderedMessageIds.Count == 0)
            {
                // No messages to play!
                return false;
            }
            
            // Zero tells ViewNextMessage to start at the first id rather than search for the
            // current one.
            CurrentState.Resident.MessageViewer.SelectedMessageId = 0;

            return ViewNextMessage();
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            switch (userActionType)
            {
                case UserActionType.NextMessageRequested:
                    {
                        // This action has two responsibilities.
                        // If it's an audio/video message, we have
                        // to check its state and potentially change
                        // it or just ignore this action. All other
                        // cases tell the viewer to move to the next message.

                        // 1) Determine if current message has been Viewed.
                        // 2) Is this an audio/video message and if so,
                        //    what is its state?

                        var currentMessageId = CurrentState.Resident.MessageViewer.SelectedMessageId;
                        var currentMessage = CurrentState.Resident.Messages.FirstOrDefault(m => m.Id == currentMessageId);
                        if (currentMessage == null)
                        {
                            return false;
                        }

                        // Only an unviewed message can be held back by its media state; a message
                        // already Viewed goes straight to the call check and on to the next
                        // message.
                        if (currentMessage.MessageStatus == ResidentMessageStatusType.None)
                        {
                            // Has not been viewed already, check its state...
                            var contentType = currentMessage.MessageContent;

                            if (contentType == ResidentMediaContentType.Audio ||
                                contentType == ResidentMediaContentType.Video)
                            {
                                // Determine the current state...
                                if (CurrentState.Resident.MessageViewer.SelectedMessageMediaStatus !=
                                    MediaStatusType.Complete)
                                {
                                    // Until the media reports Complete, the Next button acts as
                                    // play/pause, and the message stays unviewed.
                                    return NextButtonPushed();
                                }

                                // Handle the next message viewer call at the bottom of this block...
                            }

                            // Always mark this message as viewed...
                            currentMessage.MessageStatus = ResidentMessageStatusType.Viewed;
                        }

                        // if the handset state is in a call, disallow
                        // going to the next message but allow it if
                        // they haven't answered the call yet...

                        if (CurrentState.HandsetStatus == HandsetStatusType.CallConnected)
                        {
                            // This check comes after the viewed marking, so a message can become
                            // Viewed even though moving on is refused while the call is connected.
                            return false;
                        }

                        // Go to the next message if there's another one...
                        ClearPlayState();

                        // Reset this for the next user we send a message to...
                        CurrentState.Resident.SendMessageToUser.IsSent = false;

                        return ViewNextMessage();
                    }
                case UserActionType.VideoAudioPlayPauseToggled:
                {
                    // Use the same method for handling play/pause as the
                    // audio/video progress which sets the state after the
                    // user has set the current state.
                    // Only call the method if the handset is NOT in a call.
                    // If the handset state is in call, ignore the button push
                    // by the user...

                    return CurrentState.HandsetStatus != HandsetStatusType.CallConnected && 
                           NextButtonPushed();
                }
                case UserActionType.VideoMessageCallRequested:
                {
                    // Prepares the reply call to the sender of the selected message.
                    var selectedMessage = CurrentlySelectedMessage();
                    if (selectedMessage == null) { return false; }

                    // IsSent is reset on every move to a new message, so each message allows one
                    // reply.
                    if (CurrentState.Resident.SendMessageToUser.IsSent)
                    {
                        // don't send the message again...
                        return true;
                    }

                    var contentType = selectedMessage.MessageContent;
                    if (contentType == ResidentMediaContentType.Audio ||
                        contentType == ResidentMediaContentType.Video)
                    {
                        switch (CurrentState.Resident.MessageViewer.SelectedMessageMediaStatus)
                        {
                            case MediaStatusType.None:
                                return false;
                            // Here the press only resumes playback and does not set the call
                            // target; UserId is set on a later press once the status is Playing or
                            // Complete.
                            case MediaStatusType.Paused:
                                // When a message is paused, return the state back to
                                // playing so clicking on the call button will keep playing
                                // the message media...
                                CurrentState.Resident.MessageViewer.SelectedMessageMediaStatus = MediaStatusType.Playing;
                                return true;
                        }
                    }

                    // set the user id of the message sender for the outgoing call
                    CurrentState.Resident.SendMessageToUser.UserId = selectedMessage.UserId;

                    return true;
                }
                case UserActionType.OnScreenCallButtonPushed:
                {
                    // Ignore this event in this state handler..
                    return true;
                }
                default:
                    return false;
            }
        }

        #endregion
    }
}
