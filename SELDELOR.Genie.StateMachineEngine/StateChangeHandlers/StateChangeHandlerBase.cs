/*
 * Implements the shared base of the display state handlers, which read and change one shared
 * display state returned by Engine.GEDS.Inst. The static ApiRequest is shared by every handler
 * type; each subclass constructor (as UserMessageHandler's does) assigns it and sets
 * HandlerForState. The TransferControlTo helpers hand control to another handler by building it
 * with that same ApiRequest and calling its TransferFromHandler, passing a source state and
 * sometimes an action. Logging goes through one lazily created NLog logger.
 */
using SELDELOR.Genie.ApiRequestService;
using System;
using System.Collections.Generic;
using System.Linq;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;
using NLog;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public abstract class StateChangeHandlerBase
    {
        #region Protected fields

        /// <summary>
        /// Static, so the last handler constructed sets it for all handlers, including those
        /// created by the transfer helpers below.
        /// </summary>
        protected static IApiRequest ApiRequest;
        /// <summary>
        /// Passed as the source state when this handler hands control to the static text viewer.
        /// </summary>
        protected DisplayStateType HandlerForState;

        private static Logger _logger;

        #endregion

        #region Protected properties

        protected static IGenieDisplayState CurrentState
        {
            get { return Engine.GEDS.Inst; }
        }

        /// <summary>
        /// Builds a new list on each read, so adding to it leaves the state alone, but changing an
        /// element's status changes the shared message.
        /// </summary>
        protected static List<ResidentMessageState> NewResidentMessages
        {
            get { return CurrentState.Resident.Messages.Where(m => m.MessageStatus == ResidentMessageStatusType.None).ToList(); }
        }

        // Older messages are those that have already been marked with a status
        protected static IEnumerable<ResidentMessageState> OldResidentMessages
        {
            get { return
                    CurrentState.Resident.Messages.Where(m =>
                            m.MessageStatus != ResidentMessageStatusType.None).ToList(); }
        }

        /// <summary>
        /// Only the first album with HasNew is checked: the result is true only if that album has
        /// an item that is new and has no DateLastViewed. If no album has HasNew, the null album
        /// yields false.
        /// </summary>
        protected static bool HasNewMemoryAlbumItems()
        {
            // County memory albums for any new memories at all...
            // if there are none, we should see if there are any existing albums
            // that have new items added to the albums such that the
            // memory items that are new are greater than zero when counted...

            var album = CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums
                .FirstOrDefault(a => a.HasNew);

            return album?.AlbumMediaItems.FirstOrDefault(i => i.IsNew && !i.DateLastViewed.HasValue) != null;
        }

        #endregion

        #region Protected methods

        protected static void SetDisplayModeAndState(KioskModeType mode, DisplayStateType state)
        {
            CurrentState.Kiosk.Mode = mode;
            CurrentState.State = state;
        }

        /// <summary>
        /// Returns null when no message matches SelectedMessageId, for example while it is still 0.
        /// </summary>
        protected static ResidentMessageState CurrentlySelectedMessage()
        {
            return CurrentState.Resident.Messages
                .FirstOrDefault(m => m.Id == CurrentState.Resident.MessageViewer.SelectedMessageId);
        }

        /// <summary>
        /// Each user's IsSelected is rewritten, so earlier selections are cleared; with an unknown
        /// id none stays selected and null is returned. If ids repeat, all matches are selected and
        /// the first is returned.
        /// </summary>
        protected static ResidentUserState SetSelectedResidentUser(string userId)
        {
            // select only the user with the given id...
            foreach (var user in CurrentState.Resident.Users)
            {
                user.IsSelected = (user.Id == userId);
            }

            return CurrentState.Resident.Users.FirstOrDefault(u => u.IsSelected);
        }

        /// <summary>
        /// The viewer's text list, next state and index are set before the handoff, so they are in
        /// place when the static text handler runs.
        /// </summary>
        protected bool TransferControlToStaticTextView(List<StaticTextAndHeaderState> textTypes, DisplayStateType nextDisplayStateType)
        {
            CurrentState.Resident.StaticTextViewer.TextTypes = textTypes;
            CurrentState.Resident.StaticTextViewer.NextDisplayStateType = nextDisplayStateType;
            // Make sure we start out at the first one...
            CurrentState.Resident.StaticTextViewer.CurrentIndex = 0;

            new StaticTextHandler(ApiRequest).TransferFromHandler(HandlerForState, UserActionType.NextMessageRequested);

            // Returns true whatever the static text handler's transfer returned.
            return true;
        }

        protected static bool TransferControlToWelcome(DisplayStateType fromState)
        {
            return new WelcomeHandler(ApiRequest).TransferFromHandler(fromState); // welcome needs no action
        }

        protected static bool TransferControlToPhoneBook(DisplayStateType fromState)
        {
            return new PhoneBookHandler(ApiRequest).TransferFromHandler(fromState, UserActionType.ViewPhoneBookRequested);
        }

        protected static bool TransferControlToMemoryAlbums(DisplayStateType fromState, UserActionType action = UserActionType.ViewMemoryAlbumsRequested)
        {
            return new MemoryAlbumsHandler(ApiRequest).TransferFromHandler(fromState, action);
        }

        protected static bool TransferControlToMemoryAlbumMediaItems(DisplayStateType fromState)
        {
            return new MemoryAlbumMediaItemHandler(ApiRequest).TransferFromHandler(fromState);
        }

        protected static bool TransferControlToUserMessages(DisplayStateType fromState)
        {
            return new UserMessageHandler(ApiRequest).TransferFromHandler(fromState, UserActionType.NextMessageRequested);
        }

        protected static bool TransferControlToInfoManuals(DisplayStateType fromState)
        {
            // With zero manuals this returns false and no handler is created, because && stops
            // early.
            return CurrentState.Kiosk.GenieManualMedia.Count > 0 &&
                   new GenieInfoManualsHandler(ApiRequest).TransferFromHandler(fromState);
        }

        protected static bool TransferControlToGenieInfo(DisplayStateType fromState)
        {
            return new GenieInfoHandler(ApiRequest).TransferFromHandler(fromState);
        }

        private static Logger GetLogger()
        {
            // Creates the logger on first use and reuses it afterwards.
            return _logger ?? (_logger = LogManager.GetCurrentClassLogger());
        }

        protected static void LogError(string methodName, string message)
        {
            GetLogger().Error($"{methodName}:{message}");
        }

        protected static void LogWarn(string methodName, string message)
        {
            GetLogger().Warn($"{methodName}:{message}");
        }

        protected static void LogDebug(string message)
        {
            GetLogger().Debug(message);
        }

        protected static void LogInfo(string message)
        {
            GetLogger().Info(message);
        }

        protected static void LogException(Exception ex, string message = null)
        {
            GetLogger().Error(ex, message);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Subclasses return false when they cannot take control; UserMessageHandler does this when
        /// there are no ordered message ids.
        /// </summary>
        public abstract bool TransferFromHandler(DisplayStateType fromHandler,
            UserActionType actionType = UserActionType.None);

        public abstract bool HandleUserAction(UserActionType userActionType, object actionData = null);

        /// <summary>
        /// Handlers that take special actions override this; UserMessageHandler uses it to record a
        /// media status message.
        /// </summary>
        public virtual void HandleSpecialAction(SpecialActionType actionType, object actionData = null)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
