using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.StateMachineEngine.StateChangeHandlers;
using NLog;
using System;
using System.Linq;
using System.Reflection;

namespace SELDELOR.Genie.StateMachineEngine
{
    /// <summary>
    /// Owns the single display state held in GEDS and picks a new state change handler for each
    /// user action. Every instance shares that state, so creating a second Engine resets the kiosk
    /// for all of them.
    /// </summary>
    public class Engine
    {
        private readonly IApiRequest _apiRequest;
        /// <summary>
        /// Static and filled lazily by GetLogger, so static members such as ResetToAmbientMode can
        /// log before any Engine exists.
        /// </summary>
        private static NLog.Logger _logger;

        public Engine(KioskState kioskState, IApiRequest apiRequest, EventHandler residentActivationEventHandler)
        {
            GetLogger().Trace("Engine ctor - start.");
            // The kiosk must be set before ResetCurrentDisplayState runs, otherwise the kiosk
            // flags would not be reset.
            Engine.GEDS.Inst.Kiosk = kioskState;
            _apiRequest = apiRequest;
            this.ResidentActivationEvent += residentActivationEventHandler;
            // Initialize all state/properties
            Engine.ResetCurrentDisplayState();
            GetLogger().Trace("Engine ctor - end.");
        }

        public static IGenieDisplayState CurrentState => Engine.GEDS.Inst;

        /// <summary>
        /// Process-wide display state, serialized as a whole and sent to the display. The private
        /// constructor keeps Inst the only instance.
        /// </summary>
        public sealed class GEDS : IGenieDisplayState
        {
            /// <summary>
            /// Hook into the .Net memory management capability. If an empty nested static class does this
            /// instead, and the implementation is instance, it gets called each time
            /// the instance is accessed, which is not what we want.
            /// </summary>
            public static GEDS Inst { get; } = new GEDS();

            private GEDS()
            { }

            /// <summary>
            /// If the client authored a state change message, this information
            /// will be passed and put here so that the proper transfer method
            /// can be called when the state machine is executing.
            ///
            /// The convention is that the state machine knows already which
            /// state it will be entering, but we need address in the TransferFrom
            /// method the scenario that the calling object is the same handler
            /// (e.g., the memory albums handler transfers to itself because
            /// the page scrolled).
            /// </summary>
            public KeySlotStatusType KeySlotStatus { get; set; }
            public HandsetStatusType HandsetStatus { get; set; }
            public int LastButtonPressedId { get; set; }
            /// <summary>
            /// Lets a handler tell whether it is being entered from another state or from itself.
            /// </summary>
            public DisplayStateType TransferredFromHandlerForStateType { get; set; }
            /// <summary>
            /// Which type of display this session will go into. Begin by assuming it's ambient
            /// for a few simple reasons:
            ///  1) this is the boot state and the resident key card will be the first time it's needed.
            ///  2) if a key card is present from boot, the handset will receive an
            ///     'off hook' indication and respond accordingly.
            ///
            /// It's easy to check, so if the resident next is present, enforce
            /// this rule in the SetState method and change the mode to resident and then
            /// change the state enum to ...
            /// </summary>
            public DisplayStateType State { get; set; }
            public KioskState Kiosk { get; set; }
            public ResidentState Resident { get; set; }
        }

        /// <summary>
        /// THE state machine engine implementation. To change the state,
        /// * read the current state to decide IF the operation is permitted
        /// * determine WHICH change state handler object to create (it's
        ///   instantiated in this method)
        /// * and then execute it.
        ///
        /// Concerning named methods and naming convention used to let the preceding
        /// state handler object the succeeding object can call 'into' the preceding
        /// object - when the state has to rebuilt with the data model, or changed to a
        /// new state.
        /// * if there is an existing state change handler object, call its CanEnterState method.
        /// * if the transfer is permitted (above), call either TransferFromHandler or
        ///   ModelNotExistUse ReInit, depending upon
        ///   * the existence of an existing data model to reinitialize, or
        ///   * the need to build a new model, is the data payload.
        /// </summary>
        /// <param name="userActionType"></param>
        /// <param name="actionData"></param>
        /// <returns>true if the action is successful, otherwise false, meaning no state change is executed</returns>
        public bool ProcessUserAction(UserActionType userActionType, object actionData = null)
        {
            GetLogger().Trace(System.Reflection.MethodInfo.GetCurrentMethod()?.Name, $"userActionType={userActionType}");
            // Computed from the state as it stands before this action is handled, so it reflects
            // what the resident was doing when the action arrived.
            Engine.GEDS.Inst.Kiosk.RequestHandsetDown = AskToPutHandsetDown();
            // These one-shot flags are cleared on every user action so that a warning shown for
            // the previous action is not sent again.
            Engine.GEDS.Inst.Kiosk.PhoneBookRequestWithoutActivation = false;
            Engine.GEDS.Inst.Kiosk.MemoryAlbumRequestWithoutActivation = false;
            Engine.GEDS.Inst.Kiosk.UnrecognizedKeyCardId = false;
            Engine.GEDS.Inst.Kiosk.IsDeActivating = false;
            Engine.GEDS.Inst.Kiosk.ResidentSessionTimedOut = false;

            // Reset, phone book and memory album buttons work from any state. Every other action
            // goes to the handler for the current state, and an unmapped state makes GetHandler
            // throw.
            return userActionType switch
            {
                UserActionType.ResetToAmbientAction =>ResetToAmbientMode(),
                UserActionType.PhoneBookAction => this.HandlePhoneBookButtonPress(),
                UserActionType.MemoryAlbumAction => HandleMemoryAlbumButtonPress(),
                _ => this.GetHandler(Engine.GEDS.Inst.State)?.HandleUserAction(userActionType, actionData) ?? throw new ApplicationException($"{MethodInfo.GetCurrentMethod()?.Name}({userActionType}) - no action handler found.")
            };
        }

        /// <summary>
        /// Applies events that come from hardware, timers and the display rather than from the
        /// resident. Exceptions are logged and swallowed, so a failing action leaves the state
        /// partly updated and does not stop the caller.
        /// </summary>
        public void ProcessInternalEngineAction(InternalEngineActionType internalEngineActionType,
            object actionData = null)
        {
            GetLogger().Trace($@"ProcessInternalEngineAction({internalEngineActionType})");

            GetLogger().Debug($@"Internal engine action. actionType={internalEngineActionType}. {nameof(actionData)}={actionData}");

            try
            {
                switch (internalEngineActionType)
                {
                    case InternalEngineActionType.DisplayWarningMessageTimeoutAction:
                        Engine.GEDS.Inst.State = DisplayStateType.StartupState;
                        break;
                    case InternalEngineActionType.KeySlotStateChange:
                    {
                        if (actionData is KeySlotStatusType kss)
                        {
                            Engine.GEDS.Inst.KeySlotStatus = kss;
                        }

                        break;
                    }
                    case InternalEngineActionType.PhoneStateChange:
                    {
                        if (actionData is HandsetStatusType hst)
                        {
                            Engine.GEDS.Inst.HandsetStatus = hst;
                        }

                        break;
                    }
                    case InternalEngineActionType.SystemReadyState:
                    {
                        if (actionData is bool rs)
                        {
                            // The flag is set directly from the ready value, so true here means
                            // offline.
                            Engine.GEDS.Inst.Kiosk.IsOffline = rs;
                        }

                        break;
                    }
                    case InternalEngineActionType.KioskIsRebooting:
                    {
                        Engine.GEDS.Inst.Kiosk.IsRebooting = true;
                        break;
                    }
                    case InternalEngineActionType.KioskManagerAction:
                    {
                        var managerHandler = new KioskManagerHandler();
                        managerHandler.TransferFromHandler(Engine.GEDS.Inst.State);
                        break;
                    }
                    case InternalEngineActionType.KioskIsActivating:
                        Engine.GEDS.Inst.Kiosk.IsActivating = true;
                        break;
                    case InternalEngineActionType.KioskIsDeActivating:
                        Engine.GEDS.Inst.Kiosk.IsDeActivating = true;
                        break;
                    case InternalEngineActionType.SessionTimeout:
                        Engine.GEDS.Inst.Kiosk.ResidentSessionTimedOut = true;
                        break;
                    case InternalEngineActionType.KeyCardIsUnrecognized:
                        Engine.GEDS.Inst.Kiosk.UnrecognizedKeyCardId = true;
                        // An unrecognized card ends the activation attempt, so the activating flag
                        // is cleared together with raising the warning.
                        Engine.GEDS.Inst.Kiosk.IsActivating = false;
                        break;
                    case InternalEngineActionType.SendMessageToUserIsSent:
                        if (Engine.GEDS.Inst.Resident?.SendMessageToUser != null)
                        {
                            Engine.GEDS.Inst.Resident.SendMessageToUser.IsSent = true;
                        }

                        break;
                    case InternalEngineActionType.SendMessageToUserNotSent:
                        // Unlike the Sent case, there is no null check here. A missing resident or
                        // message throws, and the catch below logs it.
                        Engine.GEDS.Inst.Resident.SendMessageToUser.IsSent = false;
                        break;
                    case InternalEngineActionType.MediaStatusChange:
                    {
                        if(actionData is DisplayMediaStatusMessage message)
                        {
                            // Only the handler for the state currently on screen receives the
                            // media-ended notice. Media status that arrives in any other state is
                            // dropped.
                            if (Engine.GEDS.Inst.Kiosk.Mode == KioskModeType.Kiosk && Engine.GEDS.Inst.State == DisplayStateType.GenieInfoManualMediaItemState)
                            {
                                var handler = new GenieInfoManualMediaItemHandler();
                                handler.HandleSpecialAction(SpecialActionType.MediaEndedAction, message);
                            }
                            else if (Engine.GEDS.Inst.Kiosk.Mode == KioskModeType.Kiosk && Engine.GEDS.Inst.State == DisplayStateType.PromotionalState)
                            {
                                var handler = new PromotionalHandler(_apiRequest);
                                handler.HandleSpecialAction(SpecialActionType.MediaEndedAction, message);
                            }

                            // Memory album and user message playback belong to a resident session,
                            // so they are handled only while a resident is present.
                            if (Engine.GEDS.Inst.Resident != null)
                            {
                                if (Engine.GEDS.Inst.State == DisplayStateType.MemoryAlbumItemState)
                                {
                                    var handler = new MemoryAlbumMediaItemHandler(_apiRequest);
                                    handler.HandleSpecialAction(SpecialActionType.MediaEndedAction, message);
                                }
                                else if (Engine.GEDS.Inst.State == DisplayStateType.UserMessageState)
                                {
                                    var handler = new UserMessageHandler(_apiRequest);
                                    handler.HandleSpecialAction(SpecialActionType.MediaEndedAction, message);
                                }
                            }
                        }

                        break;
                    }
                    case InternalEngineActionType.ShutdownSoftware:
                        Engine.GEDS.Inst.State = DisplayStateType.Shutdown;
                        break;
                    case InternalEngineActionType.None:
                    {
                        break;
                    }
                    default:
                        LogError(System.Reflection.MethodInfo.GetCurrentMethod()?.Name, $"Internal engine action {internalEngineActionType} has not been implemented yet.");
                        break;
                }
            }
            catch (Exception ex)
            {
                LogException(System.Reflection.MethodInfo.GetCurrentMethod()?.Name, ex);
            }
        }


        /// <summary>
        /// The big question is, what state should the kiosk go to?
        /// </summary>
        private bool HandlePhoneBookButtonPress()
        {
            bool result;

            if (Engine.GEDS.Inst.Resident == null)
            {
                Engine.GEDS.Inst.Kiosk.PhoneBookRequestWithoutActivation = true;
                result = true;
                return result;
            }

            result = CanGoToPhonebookOrMemoryAlbums()
                     && new PhoneBookHandler(_apiRequest).TransferFromHandler(Engine.GEDS.Inst.State);

            return result;
        }

        private bool HandleMemoryAlbumButtonPress()
        {
            bool result;

            if (Engine.GEDS.Inst.Resident == null)
            {
                Engine.GEDS.Inst.Kiosk.MemoryAlbumRequestWithoutActivation = true;
                result = true;
                return result;
            }

            result = CanGoToPhonebookOrMemoryAlbums()
                     && new MemoryAlbumsHandler(_apiRequest).TransferFromHandler(Engine.GEDS.Inst.State);

            return result;
        }

        private static bool CanGoToPhonebookOrMemoryAlbums()
        {
            // A lifted handset blocks both screens. The resident check repeats the caller's guard.
            if (Engine.GEDS.Inst.HandsetStatus == HandsetStatusType.OFF_HOOK ||
                Engine.GEDS.Inst.Resident == null) return false;

            return true;
        }

        /// <summary>
        /// Creates the state handler that belongs to the given display state.
        /// </summary>
        /// <returns>A new instance of a state handler. If no handler exists for the state,
        /// an exception is thrown.</returns>
        private StateChangeHandlerBase GetHandler(DisplayStateType state) =>
            state switch
            {
                DisplayStateType.NoState => new NoStateHandler(),
                DisplayStateType.StartupState => new NoStateHandler(),
                DisplayStateType.AmbientState => new AmbientHandler(_apiRequest),
                DisplayStateType.PromotionalState => new PromotionalHandler(_apiRequest),
                DisplayStateType.GenieInfoManualsState => new GenieInfoManualsHandler(_apiRequest),
                DisplayStateType.GenieInfoManualMediaItemState => new GenieInfoManualMediaItemHandler(),
                DisplayStateType.WelcomeState => new WelcomeHandler(_apiRequest),
                DisplayStateType.NewMessagesState => new NewMessageSummaryHandler(_apiRequest),
                DisplayStateType.UserMessageState => new UserMessageHandler(_apiRequest),
                DisplayStateType.SendMessageToUserState => new SendMessageToUserHandler(),
                DisplayStateType.PhoneBookState => new PhoneBookHandler(_apiRequest),
                DisplayStateType.MemoryAlbumListState => new MemoryAlbumsHandler(_apiRequest),
                DisplayStateType.MemoryAlbumItemState => new MemoryAlbumMediaItemHandler(_apiRequest),
                DisplayStateType.TextState => new StaticTextHandler(_apiRequest),
                DisplayStateType.KioskManagerActivationState => CreateKioskManagerHandler(),
                DisplayStateType.GenieInfoState => new GenieInfoHandler(_apiRequest),
                _ => LogHandlerError(state),
            };

        private KioskManagerHandler CreateKioskManagerHandler()
        {
            var handler = new KioskManagerHandler();
            // Hooks the manager's activation so that the engine's subscribers hear about it as a
            // resident activation.
            handler.ActivationEvent += ManagerImpersonatingResident;
            return handler;
        }

        /// <summary>
        /// Raised when a kiosk manager activates a resident session.
        /// </summary>
        public event EventHandler ResidentActivationEvent;

        private void ManagerImpersonatingResident(object sender, EventArgs e)
        {
            Engine.GEDS.Inst.Kiosk.IsImpersonating = true;

            this.ResidentActivationEvent?.Invoke(this, e);
        }

        private static NLog.Logger GetLogger()
        {
            return _logger ??= LogManager.GetCurrentClassLogger();
        }
        private static void LogError(string methodName, string message)
        {
            GetLogger().Error($"{methodName}:{message}");
        }
        private static void LogException(string methodName, Exception ex)
        {
            GetLogger().Error(ex, $"Method name: {methodName}");
        }

        /// <summary>
        /// Declared to return a handler only so it can stand in a switch arm; it always throws.
        /// </summary>
        private static StateChangeHandlerBase LogHandlerError(DisplayStateType state)
        {
            LogError(nameof(GetHandler), "Missing handler. No operation is possible.");
            throw new ArgumentException($"There is no handler defined for the current state: {state}", nameof(state));
        }

        /// <summary>
        /// Decides whether the display should ask for the handset to go down. This is true when the
        /// handset is off hook during an activation, with no resident, or in any resident screen
        /// other than messaging and the phone book, which use the handset.
        /// </summary>
        private static bool AskToPutHandsetDown()
        {
            // Policy: if the handset is NOT off-hook, do nothing
            if (Engine.GEDS.Inst.HandsetStatus != HandsetStatusType.OFF_HOOK)
                return false;

            // The key card is in the kiosk but the kiosk hasn't responded yet with a tap.
            if (Engine.GEDS.Inst.Kiosk.IsActivating)
                return true;

            // The key card is not in the kiosk, bu the phone is resting
            if (Engine.GEDS.Inst.Resident == null)
                return true;

            // Answering this question: is the resident exiting the mobility state properly
            return Engine.GEDS.Inst.State switch
            {
                DisplayStateType.SendMessageToUserState => false,
                DisplayStateType.PhoneBookState => false,
                DisplayStateType.UserMessageState => false,

                _ => true
            };
        }

        private static void ResetCurrentDisplayState()
        {
            GetLogger().Trace("ResetCurrentDisplayState()");
            var message = "Resetting Display State Object:";
            try
            {
                message += "...Current";
                Engine.GEDS.Inst.State = DisplayStateType.NoState;
                Engine.GEDS.Inst.TransferredFromHandlerForStateType = DisplayStateType.NoState;

                if (Engine.GEDS.Inst.Kiosk != null)
                {
                    message += "...Kiosk";
                    Engine.GEDS.Inst.Kiosk.Mode = KioskModeType.NotModalKiosk;
                    Engine.GEDS.Inst.Kiosk.UnrecognizedKeyCardId = false;
                    Engine.GEDS.Inst.Kiosk.IsDeActivating = false;
                    Engine.GEDS.Inst.Kiosk.ResidentSessionTimedOut = false;
                    Engine.GEDS.Inst.Kiosk.IsImpersonating = false;
                    Engine.GEDS.Inst.Kiosk.IsRebooting = false;
                }

                if (Engine.GEDS.Inst.Resident != null)
                {
                    message += "...Resident";
                    // Collections are cleared before the resident is dropped, so any other holder
                    // of these lists sees them empty.
                    Engine.GEDS.Inst.Resident.PhoneBook?.Users?.Clear();
                    Engine.GEDS.Inst.Resident.NewMessagesSummary?.Users?.Clear();
                    Engine.GEDS.Inst.Resident.StaticTextViewer?.TextTypes?.Clear();
                    Engine.GEDS.Inst.Resident.MemoryAlbumCollection?.MemoryAlbums?.Clear();
                    Engine.GEDS.Inst.Resident.Messages?.Clear();
                    Engine.GEDS.Inst.Resident.Users?.Clear();

                    // The null-forgiving operator only quiets the nullable warning; Resident is
                    // null afterwards.
                    Engine.GEDS.Inst.Resident = null!;
                }

                message += "...Done.";
            }
            catch (Exception ex)
            {
                message += "\n*** An exception was caught in ResetCurrentDisplayState()";
                LogException(System.Reflection.MethodInfo.GetCurrentMethod()?.Name, ex);
            }

            GetLogger().Debug(message);
        }

        /// <summary>
        /// Clears everything first, then sets ambient state and mode. This relies on Kiosk being
        /// set, since the mode is written without a null check.
        /// </summary>
        public static bool ResetToAmbientMode()
        {
            GetLogger().Trace("ResetToAmbientMode()");
            ResetCurrentDisplayState();
            Engine.GEDS.Inst.State = DisplayStateType.AmbientState;
            Engine.GEDS.Inst.Kiosk.Mode = KioskModeType.AmbientMode;

            return true;
        }
    }
}
