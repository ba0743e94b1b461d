/*
 * Wraps one local MSMQ queue chosen by a MessageQueueType, which the Paths table turns into one of
 * six private paths. Send writes the string into the message's body stream as UTF-8. Given a
 * callback, the constructor starts a background thread that waits on Receive forever, decodes each
 * body and hands it to the callback. An exception while decoding or in the callback is logged, and
 * the loop goes on to the next message. AllQueuesInstalled checks each distinct path once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Text;
using System.Threading;
using NLog;

namespace SELDELOR.Genie.MessageQueuing
{
    /// <summary>
    /// One end of a kiosk message queue (MSMQ). Bodies are UTF-8 text. A queue created with a
    /// callback receives on its own thread, which keeps it alive after the caller drops it.
    /// </summary>
    public class CustomMessageQueue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A path starting with "." names a private queue on the local computer. Each path is
        /// shared by two or three of the MessageQueueType names below.
        /// </summary>
        private const string ButtonsQueue = @".\private$\genie-controller-buttons";
        private const string KeyCardQueue = @".\private$\genie-controller-keycard";
        private const string ControllerQueue = @".\private$\genie-sms-controller";
        private const string DisplayStateQueue = @".\private$\genie-sms-display";
        private const string DisplayReadyQueue = @".\private$\genie-display-sms";
        private const string MediaStatusQueue = @".\private$\genie-display-mediastatus";

        /// <summary>
        /// Each queue's sender and receiver know it under different names.
        /// </summary>
        private static readonly Dictionary<MessageQueueType, string> Paths = new Dictionary<MessageQueueType, string>
        {
            [MessageQueueType.ButtonPressed] = ButtonsQueue,
            [MessageQueueType.KeypadButtons] = ButtonsQueue,
            [MessageQueueType.KeyCardStates] = KeyCardQueue,
            [MessageQueueType.KeyCard] = KeyCardQueue,
            [MessageQueueType.StateController] = ControllerQueue,
            [MessageQueueType.SmsQueueController] = ControllerQueue,
            [MessageQueueType.Display] = DisplayStateQueue,
            [MessageQueueType.GenieDisplayState] = DisplayStateQueue,
            [MessageQueueType.StateDisplay] = DisplayStateQueue,
            [MessageQueueType.DisplaySMS] = DisplayReadyQueue,
            [MessageQueueType.StateMachineEngine] = DisplayReadyQueue,
            [MessageQueueType.DisplayMediaStatus] = MediaStatusQueue,
            [MessageQueueType.StateMachineMediaStatus] = MediaStatusQueue
        };

        private readonly MessageQueueType _name;
        private readonly MessageQueue _queue;

        public CustomMessageQueue(CustomMessageQueueArgs args)
        {
            _name = args.QueueName;
            // Every named MessageQueueType has an entry, but a value cast from an unnamed number
            // would throw KeyNotFoundException here.
            _queue = new MessageQueue(Paths[args.QueueName]);
            // Purging drops any messages queued before this instance was made, before it sends or
            // receives.
            if (args.Purge)
            {
                _queue.Purge();
            }

            if (args.MessageReceivedCallback != null)
            {
                // Being a background thread, it does not keep the process from exiting. Its name
                // carries the queue type, e.g. "Queue Display".
                new Thread(() => ReceiveLoop(args.MessageReceivedCallback)) { IsBackground = true, Name = $"Queue {_name}" }.Start();
            }
        }

        /// <returns>string.Empty when every queue exists, otherwise the missing queues' paths.</returns>
        public static string AllQueuesInstalled() =>
            string.Join(", ", Paths.Values.Distinct().Where(path => !MessageQueue.Exists(path)));

        public void Send(string body)
        {
            // The body goes in as raw UTF-8 bytes rather than through a formatter, and ReceiveLoop
            // reads it back with the same encoding.
            _queue.Send(new Message { BodyStream = new MemoryStream(Encoding.UTF8.GetBytes(body)) });
        }

        public void DeleteAllMessagesInQueue()
        {
            _queue.Purge();
        }

        private void ReceiveLoop(EventHandler<MessageEventArgs> callback)
        {
            while (true)
            {
                // Receive has no timeout and blocks this thread until a message arrives.
                var message = _queue.Receive();
                try
                {
                    var body = new StreamReader(message.BodyStream, Encoding.UTF8).ReadToEnd();
                    // The callback runs on this receiving thread, so a handler that touches the UI
                    // has to marshal, for example through DispatcherHelper.CheckBeginInvokeOnUI.
                    callback(this, new MessageEventArgs { MessageBody = body });
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to handle a message of queue {_name}.");
                }
            }
        }
    }

    /// <summary>
    /// A null MessageReceivedCallback gives an end that only sends.
    /// </summary>
    public class CustomMessageQueueArgs
    {
        public MessageQueueType QueueName { get; set; }
        public bool Purge { get; set; }
        public EventHandler<MessageEventArgs> MessageReceivedCallback { get; set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public string MessageBody { get; set; }
    }

    /// <summary>
    /// There are thirteen names over six paths. A new member needs its own Paths entry, or the
    /// constructor throws for it.
    /// </summary>
    public enum MessageQueueType
    {
        ButtonPressed,
        KeypadButtons,
        KeyCardStates,
        KeyCard,
        StateController,
        SmsQueueController,
        Display,
        GenieDisplayState,
        StateDisplay,
        DisplaySMS,
        StateMachineEngine,
        DisplayMediaStatus,
        StateMachineMediaStatus
    }
}
