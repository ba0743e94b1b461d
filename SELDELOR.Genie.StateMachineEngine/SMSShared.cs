using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.MessageQueuing;
using NLog;
using System;
using System.Security;
using System.Text.Json;

namespace SELDELOR.Genie.StateMachineEngine
{
    public class ResidentActivationEventArgs : EventArgs
    {
        public int KeyCardId { get; set; }
    }

    /// <summary>
    /// Service host that wires the message queues, holds the handset and key slot status from the
    /// controller, creates the engine client lazily, and sends the display state to the display.
    /// </summary>
    public class SMSShared
    {
        private readonly bool _simulatorIsActive;

        public SMSShared
        (
            EventHandler onBootstrapCompleteEventHandler = null, // for simulator use only
            string ownerProcess = "StateMachineService"
        )
        {
            Logger.Trace("\n** SMSShared ctor - invoked by process=" + ownerProcess);
            // Any owner name other than StateMachineService, compared without regard to case, is
            // treated as the simulator, which never sends ready to the controller.
            _simulatorIsActive = !ownerProcess.Equals("StateMachineService", StringComparison.InvariantCultureIgnoreCase);

            if (onBootstrapCompleteEventHandler != null)
            {
                OnBootstrapCompleteEvent += onBootstrapCompleteEventHandler;
            }

            // before anything else, verify the message queues are installed. If not, crash.
            var missingQueues = CustomMessageQueue.AllQueuesInstalled();
            // AllQueuesInstalled returns the missing queues as text, so any non-empty result means
            // startup must fail.
            if (missingQueues != string.Empty)
            {
                Logger.Fatal($"One or more required message queues are not installed: {missingQueues}");
                throw new ApplicationException("SMSShared: MSMQ error. At least one message queue is not installed.");
            }

            InitializeMessageQueues();

            // Inform the display not to send messages until the SMService has cleared all messages from the queues.
            Logger.Debug("Tell Controller we are NOT ready to handle its events.");
            var controlMessage = new SmsMessage { IsReady = false };
            // The controller is told it is not ready until a display has bootstrapped, so hardware
            // events are not sent before a client exists.
            _smsControllerMessageQueue.Send(JsonSerializer.Serialize(controlMessage));

            Logger.Info("Waiting for the display to signal it is ready.");
            Logger.Trace("\n** SMSShared ctor - end.");
        }

        private Bootstrapper _bootstrapper;

        public static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created lazily, so the null check in the StateEngineClient getter can never be true.
        /// </summary>
        private Bootstrapper Bootstrapper => _bootstrapper ??= new Bootstrapper();

        private void BootstrapKiosk(BootstrapEventArgs args = null)
        {
            Logger.Trace("BootstrapKiosk()");
            // Bootstrap state and model, which could be rebuilt after starting
            // the state machine engine and dependencies.
            try
            {
                var message = "\n\n*** Kiosk bootstrap sequence started.";
                if (args != null)
                {
                    if (args.KioskManagerActivation)
                    {
                        message += "\n    Interrupted the activation of a managers key";
                    }
                    else
                    {
                        message += $"\n    Interrupted activation of resident key {args.ActivateKeyCardId}";
                    }
                }
                Logger.Info(message);

                // The state machine engine and its high level dependents are guaranteed to be non-operational as of now
                _stateMachineEngineClient = null; // allow the system to make a new client

                if (!string.IsNullOrEmpty(StateEngineClient.CurrentDisplayState.Kiosk.StartupErrorMessage))
                {
                    Logger.Error("*** Failed to create the State Engine Client.\nReason:" + StateEngineClient.CurrentDisplayState.Kiosk.StartupErrorMessage);
                    SendCurrentDisplayState("Failed to create the State Engine Client");
                    return;
                }

                Logger.Debug("Successfully created a new State Engine Client.");

                // If we haven't engaged the controller service, it's time.
                EngageControllerService();

                message = "\n*** Kiosk bootstrap sequence complete.";
                if (args != null)
                {
                    if (args.KioskManagerActivation)
                    {
                        message += "Resuming manager activation.\n";
                    }
                    else
                    {
                        message += $"Resuming resident activation for key {args.ActivateKeyCardId}).\n";
                    }

                    Logger.Info(message);
                    // After an interrupted activation, the card or manager activation is replayed
                    // instead of entering ambient mode.
                    StateEngineClient.AutoActivateAfterBootstrapped(args);
                }
                else
                {
                    message += $"Entering ambient mode.\n\n";
                    Logger.Info(message);

                    StateEngineClient.ChangeStateToAmbientMode(); // enter ambient mode
                    SendCurrentDisplayState(); // send the resident key card image.
                }

                // If someone is listening (in this case the simulator),
                // notify it that bootstrapping in complete.
                if (OnBootstrapCompleteEvent != null)
                {
                    Logger.Debug("Invoke OnBootstrapCompleteEvent");
                    OnBootstrapCompleteEvent.Invoke(this, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Kiosk bootstrap failed.");
            }
        }

        private StateEngineClient _stateMachineEngineClient;

        /// <summary>
        /// True if there is a reference, else false.
        /// </summary>
        public bool StateEngineClientExists => _stateMachineEngineClient != null;

        /// <summary>
        /// If we have one, return it, else
        /// make one.
        ///  1) use the bootstrapper to instantiate a new client.
        ///  2) register an event handler with it.
        ///  3) return it to the caller.
        /// </summary>
        public IStateEngineClient StateEngineClient
        {
            get
            {
                // Returns null when creation fails, which is logged here; the queue callbacks then
                // pass the message over.
                if (this.StateEngineClientExists) return _stateMachineEngineClient;
                try
                {
                    Logger.Trace("StateEngineClient getter. Start.");

                    // if simulating and the client has been destroyed, create it
                    if (this.Bootstrapper == null) throw new NullReferenceException("in the StateEngineClient getter. Bootstrapper is null");
                    _stateMachineEngineClient = this.Bootstrapper.CreateStateMachineEngineClient(_displayVersion, this.BootstrapEventHandler);

                    // A new client starts from the handset and key slot status this host last saw,
                    // so a rebuild does not lose the hardware state.
                    _stateMachineEngineClient.SetEngineHandsetState(_handsetStatus);
                    _stateMachineEngineClient.SetEngineKeySlotState(_keySlotStatus);
                    Logger.Trace("StateEngineClient getter. End.");

                    return _stateMachineEngineClient;
                }
                catch (SecurityException se)
                {
                    Logger.Error(se, "Security Exception. Failed to create the state machine engine client.");
                }
                catch (Exception e) { Logger.Error(e); }

                return null;
            }
        }

        /// <summary>
        /// Respond to external state machine engine events.
        /// </summary>
        public event EventHandler OnBootstrapCompleteEvent;

        public void OnStart()
        {
            Logger.Trace("SMSShared: OnStart.");
        }

        public static void OnStop()
        {
            Logger.Info("SMSShared: OnStop");
            NLog.LogManager.Flush();
        }

        /// <summary>
        /// Returns true if there is a state engine client instance with a current display state, otherwise false.
        /// </summary>
        public bool KioskIsBootstrapped => _stateMachineEngineClient?.CurrentDisplayState != null;

        private string _displayVersion;
        private bool DisplayIsReady => !String.IsNullOrEmpty(_displayVersion);
        private int _displayIsReadyMessageCounter; // just to help debug issues

        public void KeyCardWatcherReceived(object source, MessageEventArgs e)
        {
            Logger.Trace("KeyCardWatcherReceived()");

            var previousState = _keySlotStatus;

            // Card events are dropped until the display has reported ready. The status is updated
            // only after that check, so the first event after ready is seen against NONE.
            var keyCardMessage = JsonSerializer.Deserialize<KeyCardMessage>(e.MessageBody, new JsonSerializerOptions { PropertyNameCaseInsensitive = false, IncludeFields = true });
            if (keyCardMessage == null || !DisplayIsReady)
            {
                Logger.Debug("Received a key card event but display is not ready. No operation performed.");
                return;
            }

            _keySlotStatus = keyCardMessage.State ? KeySlotStatusType.KEYCARD_IS_INSERTED : KeySlotStatusType.KEYCARD_IS_REMOVED;

            // key card init messages are scheduled. They should be ignored since the user shouldn't have
            // had an opportunity to use a key card yet.
            if (previousState == KeySlotStatusType.NONE)
            {
                Logger.Debug("Key slot state change. However it is one of the predicted initialization messages from the controller service's startup sequence. Ignoring this state change.");
                return;
            }

            if (keyCardMessage.State)
            {
                StateEngineClient?.KeyInserted(keyCardMessage.Value, keyCardMessage.IsManager);
            }
            else
            {
                StateEngineClient?.KeyRemoved(keyCardMessage.Value, keyCardMessage.IsManager);
            }
        }

        public void ButtonPressReceived(object source, MessageEventArgs e)
        {
            Logger.Trace("ButtonPressReceived()");

            var buttonMessage = JsonSerializer.Deserialize<ButtonMessage>(e.MessageBody, new JsonSerializerOptions { PropertyNameCaseInsensitive = false, IncludeFields = true });

            Logger.Debug($"ButtonPressReceived. Message={buttonMessage}");

            // Button id 31 is a rather bizarre JADE timer-driven event. Ignore it.
            if (buttonMessage == null || buttonMessage.ButtonId == 31 || !DisplayIsReady)
            {
                return;
            }

            if (buttonMessage.IsPhone) // Hook state (on/off)
            {
                // For the phone, true means on hook. The host keeps its copy so it can seed a
                // rebuilt client.
                _handsetStatus = buttonMessage.State ? HandsetStatusType.ON_HOOK : HandsetStatusType.OFF_HOOK;
                StateEngineClient?.ProcessHandsetStateChange(_handsetStatus);
            }
            else // any other button state (on/off)
            {
                StateEngineClient?.ProcessButtonAction(buttonMessage.ButtonId, buttonMessage.State);
            }
        }

        private CustomMessageQueue _smsControllerMessageQueue;
        private CustomMessageQueue _smsDisplayMessageQueue;
        private bool _controllerServiceEngaged;

        private void InitializeMessageQueues()
        {
            Logger.Trace("InitializeMessageQueues()");
            // Outbound to controller, SMS starts here. Don't care about any messages which may be in it already, from display or controller, at startup
            _smsControllerMessageQueue = new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.StateController,
                Purge = true
            });

            // State machine starts
            _smsDisplayMessageQueue = new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.Display,
                Purge = true
            });

            // Inbound queues are not stored. Their callbacks start as soon as they are created,
            // and ButtonPressReceived and KeyCardWatcherReceived drop messages until the display
            // is ready.
            new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.KeypadButtons,
                MessageReceivedCallback = ButtonPressReceived
            });

            new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.KeyCard,
                MessageReceivedCallback = KeyCardWatcherReceived
            });

            // State machine starts
            new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.StateMachineEngine,
                MessageReceivedCallback = DisplaySmsReceived
            });

            new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.StateMachineMediaStatus,
                MessageReceivedCallback = DisplaySmsMediaStatusReceived
            });
        }

        private void SendCurrentDisplayState(string optionalMessage = null)
        {
            // Nothing is sent until the display has reported a version, and nothing after it
            // reports that it is inactive.
            if (!this.DisplayIsReady) return;

            // This can be one hell of a long stream. Use sparingly, unless you want the log to turn into a 1GB hog
            if (Logger.IsTraceEnabled)
            {
                if (!string.IsNullOrEmpty(optionalMessage)) optionalMessage = "\nMsg=" + optionalMessage + "\n";
                Logger.Trace($"SendCurrentDisplayState(): Mode={StateEngineClient.CurrentDisplayState.Kiosk.Mode} State={StateEngineClient.CurrentDisplayState.State}{optionalMessage}");
            }

            _smsDisplayMessageQueue.Send(JsonSerializer.Serialize(StateEngineClient.CurrentDisplayState));
        }

        private void EngageControllerService()
        {
            // Sends ready only once per process. A later re-bootstrap does not make the controller
            // repeat its startup messages.
            if (_controllerServiceEngaged || _simulatorIsActive) return;

            Logger.Debug("SMS expects that once the Controller service is notified, it will send initialization messages for the keyslot and the handset.");
            Logger.Debug("Inform the controller service: IsReady=true.");

            var message = new SmsMessage { IsReady = true };
            _smsControllerMessageQueue.Send(JsonSerializer.Serialize(message));

            _controllerServiceEngaged = true;
            Logger.Info("The state machine client is waiting to process controller service messages.");
        }

        private void DisplaySmsReceived(object source, MessageEventArgs e)
        {
            Logger.Trace("DisplaySmsReceived()");
            var displayMessage = JsonSerializer.Deserialize<DisplayMessage>(e.MessageBody, new JsonSerializerOptions { PropertyNameCaseInsensitive = false, IncludeFields = true });
            if (displayMessage == null)
            {
                Logger.Error("SMS message received but it's NULL!");
                return;
            }

            if (!displayMessage.IsActive)
            {
                // Clearing the version makes DisplayIsReady false, which stops outbound state and
                // inbound hardware handling until the display reports ready again.
                _displayVersion = null;
                Logger.Warn("The display signaled it has stopped listening for state change messages.");
                return;
            }

            _displayVersion = displayMessage.DisplayVersion;
            _displayIsReadyMessageCounter++;
            if (_displayIsReadyMessageCounter > 1) Logger.Warn($"DisplayIsReady message repeated (received {_displayIsReadyMessageCounter} times).  Bootstrapping the kiosk again.");

            Logger.Info("Message received from Genie Kiosk Display (v " + _displayVersion + ") : 'Genie Kiosk Display Is Ready'\nStart sending state change messages to the display (after bootstrap).");

            // Every ready message bootstraps again from scratch, and any resident session in
            // progress is replaced by ambient mode.
            BootstrapKiosk();//use bootstrap args=null
        }

        private void DisplaySmsMediaStatusReceived(object source, MessageEventArgs e)
        {
            Logger.Trace("DisplaySmsMediaStatusReceived()");
            var message = JsonSerializer.Deserialize<DisplayMediaStatusMessage>(e.MessageBody, new JsonSerializerOptions { PropertyNameCaseInsensitive = false, IncludeFields = true });
            if (message == null) return;
            StateEngineClient?.ProcessMediaStatusChange(message);
        }

        private void BootstrapEventHandler(object sender, EventArgs e)
        {
            Logger.Trace("BootstrapEventHandler()");
            // A null argument ends here quietly. Arguments of any other type make the casts below
            // throw.
            if (e == null) return;
            if (Logger.IsDebugEnabled)
            {
                var args = (BootstrapEventArgs)e;
                Logger.Debug($"Handling a bootstrap event with args={args}");
            }

            BootstrapKiosk((BootstrapEventArgs)e); // pass in the args.
        }

        private HandsetStatusType _handsetStatus;
        private KeySlotStatusType _keySlotStatus;
    }
}
