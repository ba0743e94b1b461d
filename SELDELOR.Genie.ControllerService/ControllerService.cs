/*
 * Windows service that watches a USB game-controller panel and turns its button states into JSON
 * messages on two message queues. The panel comes from the RawGameController added event when the
 * device name matches. Polling is switched by ready or not-ready messages on a third queue. A
 * ready message takes a baseline reading, sends the handset and key-card states, and starts the
 * timer. Each tick compares the new button array with the stored one and sends only what changed:
 * a single newly pressed button, the key-card value or state, the range switch, or the handset.
 * One shared lock guards the panel reference, the stored reading and timer restarts.
 */
using System;
using System.ServiceProcess;
using System.Linq;
using System.Text;
using System.Configuration;
using Windows.Gaming.Input;
using NLog;
using SELDELOR.Genie.MessageQueuing;
using SELDELOR.Genie.Shared.Models;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Collections.Generic;
using System.Text.Json;

namespace SELDELOR.Genie.ControllerService
{
    internal class ControllerService : ServiceBase
    {
        /// <summary>
        /// Guards the panel reference, the stored reading and the timer restart across the timer
        /// thread, the queue callback and the device add/remove events.
        /// </summary>
        private readonly object _lock;//place to put locks

        /// <summary>
        /// Indices inside the raw button array: 0 is the key-card in/out state, 13 the manager flag
        /// and 31 the range switch.
        /// </summary>
        private const int ButtonIndexKeyState = 0;
        private const int ButtonIndexManagerIndicator = 13;
        /// <summary>
        /// The key-card value comes from indices 14 up to but not including 30, which is 16 bits
        /// with the most significant bit first, so the value lies between 0 and 65535.
        /// </summary>
        private const int ButtonIndexBinaryStart = 14;          // First binary button
        private const int ButtonIndexBinaryEnd = 30;
        private const int ButtonIndexRangeState = 31;
        /// <summary>
        /// Ordinary push buttons are indices 1 through 9. Arrays sized NumButtons + 1 let the index
        /// equal the button number, and slot 0 stays unused.
        /// </summary>
        private const int NumButtons = 9;
        /// <summary>
        /// A device is accepted as the panel only when its DisplayName equals this text exactly.
        /// </summary>
        private const string ControllerName = "HID-compliant game controller";

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        //Hardware game controller with all of its buttons, switches and posiotions
        private RawGameController _controller = null;
        /// <summary>
        /// The button queue carries single presses, range changes and handset changes. The key-card
        /// queue carries the value, the in/out state and the manager flag together.
        /// </summary>
        private readonly CustomMessageQueue _messageQueueButton;
        private readonly CustomMessageQueue _messageQueueKeyCard;
        
        private int _buttonCount;
        /// <summary>
        /// Last reading taken and the baseline the next poll is compared against. It is replaced on
        /// each poll that differs and stays null until the first ready message.
        /// </summary>
        private bool[] _buttonReading;
        private bool _phoneState;
        /// <summary>
        /// Handset index read from configuration. It is excluded from ordinary button presses and
        /// reported with IsPhone set.
        /// </summary>
        private readonly int _buttonIndexPhoneState;

        /// <summary>
        /// Started only after a ready message and restarted after each tick. A not-ready message or
        /// removal of the panel stops it.
        /// </summary>
        private readonly System.Timers.Timer _polling;

        /// <summary>
        /// Set from the IsReady value of messages on the SMS controller queue. While it is false,
        /// ticks do nothing and do not restart the timer.
        /// </summary>
        private bool _isDisplayReady = false;

        private System.ComponentModel.IContainer components = null;

        public ControllerService()
        {
            _lock = new object();//only one person can lock it when other is using this code
            Logger.Trace("\n**ControllerService ctor. Start");
            InitializeComponent();

            //check that queues are installed properly
            var queueCheckResult = CustomMessageQueue.AllQueuesInstalled();
            // A non-empty result names the missing queues.
            if (queueCheckResult != string.Empty)
            {
                Logger.Fatal($"One or more message queues are not installed: {queueCheckResult}\nAborting!");
                // Returning here skips creating the timer and queues and registering the device
                // handlers.
                return; //without completing constructor
            }

            Logger.Trace("Read configuration settings..");
            // int.Parse throws if the PollingInterval setting is absent or is not an integer. The
            // value is the tick period in milliseconds.
            var pollingInterval = int.Parse(ConfigurationManager.AppSettings["PollingInterval"]);
            _polling = new System.Timers.Timer(pollingInterval);
            _polling.Elapsed += PollingElapsed;
            Logger.Info($"Polling interval set to {pollingInterval} milliseconds");

            _buttonIndexPhoneState = int.Parse(ConfigurationManager.AppSettings["ButtonIndexPhoneState"]);
            Logger.Info($"Button {_buttonIndexPhoneState} is used for for handset events");

            Logger.Trace("Create required message queues..");
            _messageQueueButton = new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.ButtonPressed,
                Purge = true
            });
            _messageQueueKeyCard = new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.KeyCardStates,
                Purge = true
            });
            // This queue instance is not stored. Only its callback, SmsControllerReceived,
            // matters, and that callback starts and stops polling.
            new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.SmsQueueController, 
                MessageReceivedCallback = SmsControllerReceived
            });

            Logger.Trace("Set RawGameController (Added & Removed) event handlers.");
            // The panel reference is set and cleared only through these two events.
            RawGameController.RawGameControllerAdded += RawControllerAdded;
            RawGameController.RawGameControllerRemoved += RawControllerRemoved;
            Logger.Trace("\n** ControllerService ctor. Completed.");
        }


        /// <summary>
        /// Takes the baseline reading that later polls compare against, and is called inside _lock.
        /// It throws when no panel has been added. The caller catches and logs that, so the timer
        /// is not started.
        /// </summary>
        private void InitCurrentReading()
        {
            Logger.Trace("InitCurrentReading()");

            if (_controller == null)
            {
                Logger.Error("\nController hardware was not found. Check that it exists and is connected to a USB port.");
                throw new System.ApplicationException("Hardware controller not found"); //cannot continue!

            }

            // Later reads use indices up to 31, so the panel must report at least 32 buttons, or
            // those reads throw.
            _buttonCount = _controller.ButtonCount;
            Logger.Debug($"InitCurrentReading(): Number of buttons: {_buttonCount}");
            _buttonReading = new bool[_buttonCount];

            // The arrays are empty because only the button states are used.
            var switchPositions = new GameControllerSwitchPosition[] { };
            var axisPositions = new double[] { };
            _controller.GetCurrentReading(_buttonReading, switchPositions, axisPositions);
            // Kept separately for the startup handset message.
            _phoneState = _buttonReading[_buttonIndexPhoneState];

            LogCurrentReading();
        }


        /// <summary>
        /// Callback for the SMS controller queue. Each message's IsReady value turns polling off or
        /// on, and a body that deserializes to null keeps the previous flag. On ready, the order is
        /// baseline reading, then handset message, then key-card message, then timer start. Any
        /// exception, including a missing panel, is logged and skips the timer start.
        /// </summary>
        private void SmsControllerReceived(object source, MessageEventArgs e)
        {
            Logger.Trace("SmsControllerReceived()");
            try
            {
                Logger.Debug("SMS message received: " + e.MessageBody); 
                // Case-insensitive, field-inclusive options let the body bind to SmsMessage
                // whether it uses fields or properties.
                var message = JsonSerializer.Deserialize<SmsMessage>(e.MessageBody, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    IncludeFields = true
                });
                if (message != null)
                {
                    _isDisplayReady = message.IsReady;
                }

                if (!_isDisplayReady)
                {
                    if (_polling.Enabled)
                    {
                        _polling.Stop();
                        Logger.Warn("Polling stopped. Display is not ready.");
                    }
                    
                    // Ticks already running see the false flag and return without restarting the
                    // timer.
                    return;
                }
                
                Logger.Trace("Send startup values from the raw game controller so the application can initialize itself.");
                lock (_lock)
                {
                    InitCurrentReading();
                }

                //for handset (special hadnling for this event which is not exactly true/false - see PollingElapsed()
                _messageQueueButton.Send(CreateMessageBodyFromButton(_buttonIndexPhoneState, _phoneState,true));

                //Key card buttons
                var managerState = _buttonReading[ButtonIndexManagerIndicator];
                var keyState = _buttonReading[ButtonIndexKeyState];
                // The value is reported as 0 while no card is in. For example, with the card in
                // and only index 29 set, the value is 1.
                var decimalValue = keyState ? GetDecimalValue(_buttonReading) : 0;

                _messageQueueKeyCard.Send(CreateMessageBodyFromKeyCard(decimalValue, keyState, managerState));
                _polling.Start();
                Logger.Info("Polling started.");
    
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

        }

        /// <summary>
        /// ButtonId is the raw index, so range events carry 31, and handset events carry the
        /// configured index with IsPhone true.
        /// </summary>
        private static string CreateMessageBodyFromButton(int buttonId, bool state, bool isPhone = false)
        {
            return JsonSerializer.Serialize(new ButtonMessage { ButtonId = buttonId, State = state, IsPhone = isPhone });
        }

        private static string CreateMessageBodyFromKeyCard(int decimalValue, bool state, bool isManager)
        {
            return JsonSerializer.Serialize(new KeyCardMessage { Value = decimalValue, State = state, IsManager = isManager });
        }

        /// <summary>
        /// Timer handler, run on a thread-pool thread. It reads the panel and, if anything differs
        /// from the stored reading, derives what changed and stores the new reading. In one tick it
        /// can send a button press, a key-card message, a range message and a handset message.
        /// </summary>
        private void PollingElapsed(object sender, EventArgs e)//it is a handler
        {
            if (!_isDisplayReady)
            {
                //Display is not ready so don't do anything
                return;
            }
            
            try
            {
                // The timer is stopped so elapsed events do not overlap. The finally block
                // restarts it on every path, including the early return for no change, while the
                // display is ready and the panel is connected.
                _polling.Stop();

                lock (_lock)
                {//for threading propose: only one can handle this event
                    // A fresh array each tick, so the stored reading can be compared with it and
                    // then replaced.
                    var currentReading = new bool[_buttonCount];
                    var switchPositions = new GameControllerSwitchPosition[] { };
                    var axisPositions = new double[] { };
                    _controller.GetCurrentReading(currentReading, switchPositions, axisPositions);
                    
                    //Ignore the other values if they are the same as previous
                    if (_buttonReading.SequenceEqual(currentReading))
                    {
                        //Nothing changed
                        return;
                    }

                    // Bit string from index 1 onward, built only for tracing.
                    if (Logger.IsTraceEnabled)
                    {
                        var buttonList = string.Empty;
                        for (var index = 1; index < _buttonReading.Length; index++)
                        {
                            buttonList += _buttonReading[index] ? "1" : "0";
                        }

                        Logger.Trace("PollingElapsed. raw button array=" + buttonList);
                    }

                    //Response to known button events from the hardware
                    //For previous reading
                    var previousKeyState = _buttonReading[ButtonIndexKeyState];
                    var previousManagerState = _buttonReading[ButtonIndexManagerIndicator];
                    var previousHandset = _buttonReading[_buttonIndexPhoneState];
                    var previousRangeState = _buttonReading[ButtonIndexRangeState];
                    var previousDecimalValue = GetDecimalValue(_buttonReading);
                    // Copies of buttons 1 to 9 from the previous reading, indexed by button
                    // number.
                    var previousButtonsArray = new bool[NumButtons + 1];

                    for (var index = 1; index <= NumButtons; index++)
                    {
                        previousButtonsArray[index] = _buttonReading[index];
                    }

                    //For current reading
                    var currentKeyState = currentReading[ButtonIndexKeyState];
                    var currentManagerState = currentReading[ButtonIndexManagerIndicator];
                    var currentHandset = currentReading[_buttonIndexPhoneState];
                    var currentRangeState = currentReading[ButtonIndexRangeState];
                    var currentDecimalValue = GetDecimalValue(currentReading);
                    var currentButtonsArray = new bool[NumButtons + 1];

                    for (var index = 1; index <= NumButtons; index++)
                    {
                        // The handset slot stays false in the current copy, so a handset change
                        // never counts as a button press.
                        if (index != _buttonIndexPhoneState)
                            currentButtonsArray[index] = currentReading[index];
                    }

                    // Stored before any send, so the next tick compares against this reading even
                    // if a send throws.
                    _buttonReading = currentReading;

                    //Which response type did this cause?
                    var hasKeyStateChanged = currentKeyState != previousKeyState;
                    var hasManagerStateChanged = currentManagerState != previousManagerState;
                    var hasHandsetChanged = currentHandset != previousHandset;
                    var hasRangeStateChanged = currentRangeState != previousRangeState;
                    var hasValueChanged = currentDecimalValue != previousDecimalValue;

                    var changedButtonsArray = new bool[NumButtons + 1];
                    for (var index = 1; index <= NumButtons; index++)
                    {
                        // Only up-to-down transitions count, and releases are ignored. For
                        // example, if 1 and 3 were down and now 1, 3 and 5 are down, only index 5
                        // is true.
                        changedButtonsArray[index] = currentButtonsArray[index] && !previousButtonsArray[index];
                    }

                    var numTrue = changedButtonsArray.Count(b => b);

                    if (Logger.IsDebugEnabled || Logger.IsTraceEnabled)
                    {
                        LogCurrentReading();
                    }

                    // A press is sent only when exactly one button went down in this tick, so two
                    // new presses in the same tick send nothing.
                    if (numTrue == 1)
                    {
                        //only one button pressed
                        var index = Array.IndexOf(changedButtonsArray, true);
                        Logger.Debug($"Sending button press event for button {index}");
                        _messageQueueButton.Send(CreateMessageBodyFromButton(index, true, false));
                    }

                    // The non-short-circuit | evaluates all three flags. Any change sends one
                    // message holding the full current key-card state.
                    if (hasValueChanged | hasKeyStateChanged | hasManagerStateChanged)
                    {
                        if (hasValueChanged)
                            Logger.Trace("Decimal Value Changed.");
                        if (hasKeyStateChanged)
                            Logger.Trace("Key State Changed");
                        if (hasManagerStateChanged)
                            Logger.Trace("Manager State Changed");

                        var messageBody = CreateMessageBodyFromKeyCard(currentDecimalValue, currentKeyState, currentManagerState);
                        Logger.Debug($"Sending key card event. Message={messageBody}");
                        _messageQueueKeyCard.Send(messageBody);
                    }
                    // Range changes are sent in both directions with the new state, without
                    // IsPhone.
                    if (hasRangeStateChanged)
                    {
                        var messageBody = CreateMessageBodyFromButton(ButtonIndexRangeState, currentRangeState);
                        Logger.Debug($"Sending range event. Message={messageBody}");
                        _messageQueueButton.Send(messageBody);
                    }
                    // Handset changes are also sent in both directions, unlike ordinary buttons,
                    // which report only presses.
                    if (hasHandsetChanged)
                    {
                        var messageBody = CreateMessageBodyFromButton(_buttonIndexPhoneState, currentHandset, true);
                        _messageQueueButton.Send(messageBody);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                lock (_lock)
                {
                    // The timer restarts only while the display is ready and a panel is attached.
                    // A not-ready message or a removal during the tick therefore keeps it stopped.
                    if (_isDisplayReady && _controller != null) _polling.Start();
                }
            }
        }
        //it is an event and it can throw an exception
        private void RawControllerAdded(object sender, RawGameController e)
        {
            Logger.Trace("Event: RawControllerAdded()");
            try
            {
                lock (_lock)
                {//only one can handle this event
                    Logger.Debug("Controller Display Name (from event arg) is " + e.DisplayName + ")");
                    if (e.DisplayName != ControllerName)
                    {
                        Logger.Error("Event.DisplayName (" + e.DisplayName + ") DOES NOT MATCH ControllerName (" + ControllerName + ")");
                        return;
                    }
                    _controller = e;
                    Logger.Info("Raw game controller added. Name=" + ControllerName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        //event
        private void RawControllerRemoved(object sender, RawGameController e)
        {
            Logger.Trace("Event: RawControllerRemoved()");
            try
            {
                lock (_lock)
                {//only one can handle this event
                    Logger.Debug("Controller Display Name (from event arg) is " + e.DisplayName + ")");
                    // Only the removal of the stored panel stops polling; other devices are ignored.
                    if (e == _controller)
                    {
                        _controller = null;
                        Logger.Info("Raw game controller removed. Name=" + ControllerName);
                        _polling?.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Only logs here. The work is driven by the queue callback and the device events
        /// registered in the constructor.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Logger.Trace("OnStart");
        }

        protected override void OnStop()
        {
            Logger.Trace("OnStop");
            // Flushes and closes the NLog targets so buffered entries are written before the
            // process ends.
            LogManager.Shutdown(); //DO NOT EVER REMOVE THIS LINE!
        }

        /// <summary>
        /// For example, the 16 bits "0000000000000101", with indices 27 and 29 set, give 5. A
        /// 16-character string cannot overflow Int32.
        /// </summary>
        private static int GetDecimalValue(IReadOnlyList<bool> buttonReading)
        {
            var binaryString = GetBinaryString(buttonReading);

            return Convert.ToInt32(binaryString, 2);
        }

        /// <summary>
        /// Index 14 becomes the leftmost, most significant character, and index 29 the rightmost.
        /// </summary>
        private static string GetBinaryString(IReadOnlyList<bool> buttonReading)
        {
            var builder = new StringBuilder();

            for (var index = ButtonIndexBinaryStart; index < ButtonIndexBinaryEnd; index++)
            {
                builder.Append(buttonReading[index] ? "1" : "0");
            }

            return builder.ToString();
        }
        
        /// <summary>
        /// Logs the stored reading: pressed ordinary buttons at debug, one combined line at trace,
        /// and a key-card and handset summary at debug. It reads _buttonReading, so it runs only
        /// after a reading has been taken.
        /// </summary>
        private void LogCurrentReading()
        {
            var builder = new StringBuilder();

            //Debug only: Log which button(s) are pressed
            for (var index = 1; index < NumButtons + 1; index++)
            {
                if (index != _buttonIndexPhoneState && _buttonReading[index])
                {
                    builder.Append($"Button{index} was pressed. ");
                    Logger.Debug($"Button pressed: {index}");
                }
            }

            //Handset
            var handset = _buttonReading[_buttonIndexPhoneState];
            builder.Append($"B{_buttonIndexPhoneState}: {handset}");

            //Key state
            var keyState = _buttonReading[ButtonIndexKeyState];
            builder.Append($" | B0:{keyState}");

            //Manager state
            var managerState = _buttonReading[ButtonIndexManagerIndicator];
            builder.Append($" | B12:{managerState}");

            //Range state
            var rangeState = _buttonReading[ButtonIndexRangeState];
            builder.Append($" | B31:{rangeState}");

            //This full sequence of buttons
            var binaryString = GetBinaryString(_buttonReading);
            builder.Append($" | Binary:{binaryString}");

            //Decimal value of this binary code
            var decimalValue = Convert.ToInt32(binaryString, 2).ToString();
            builder.Append($" | Decimal:{decimalValue}");

            Logger.Trace(builder);

            var messageKeyCard = "Key ";
            var messageHandset = "Handset:";
            // In or Out follows the key-card state, and the bracketed number is the decoded value.
            if (keyState)
            {
                messageKeyCard = messageKeyCard + "In:[" + decimalValue + "]";
            }
            else
            {
                messageKeyCard = messageKeyCard + "Out:[" + decimalValue + "]";
            }
            if (handset)
            {
                messageHandset += "[Down]";
            }
            else
            {
                messageHandset += "[Up]";
            }
            Logger.Debug(messageKeyCard + "\t" + messageHandset);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The ServiceName set here is the one this instance runs under. The installer registers
        /// the service under its own name.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
