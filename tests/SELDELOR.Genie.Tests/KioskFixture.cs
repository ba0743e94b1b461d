/*
 * Builds a running state machine in-process: it points the message queues at temp folders, seeds a
 * media root, writes the settings, starts SMSShared and tells it the display is active, then waits
 * for the ambient state. Tests drive it by calling the button and key-card handlers directly or by
 * posting media status to its queue. They check what it posted by reading the display queue's
 * files without taking them off the queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using SELDELOR.Genie.MessageQueuing;
using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.StateMachineEngine;

namespace SELDELOR.Genie.Tests
{
    /// <summary>
    /// The state machine as its service hosts it: queue folders in a temp root, the Hub stand-in,
    /// a media root holding the synced files, and an SMSShared that the display has told it is ready.
    /// </summary>
    public sealed class KioskFixture : IDisposable
    {
        /// <summary>
        /// A queue exists only when its folder does, so every queue named here is created before
        /// anything sends or receives.
        /// </summary>
        public static readonly string[] QueueNames =
        {
            "genie-controller-buttons", "genie-controller-keycard", "genie-sms-controller", "genie-sms-display", "genie-display-sms", "genie-display-mediastatus"
        };

        /// <summary>
        /// A fresh hub per fixture, started with the default data.
        /// </summary>
        public readonly HubFixture Hub = new HubFixture();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "genie-kiosk-" + Guid.NewGuid().ToString("N"));
        public readonly SMSShared Sms;

        public KioskFixture()
        {
            // MessageQueue reads this variable each time a queue is constructed, so it must be set
            // before SMSShared opens its queues.
            Environment.SetEnvironmentVariable("GENIE_MSMQ_ROOT", Path.Combine(Root, "msmq"));
            foreach (var queue in QueueNames) Directory.CreateDirectory(Queue(queue));
            // Media files laid out as a finished sync would leave them; their content is plain
            // text, not real media.
            foreach (var file in new[] { "resident-1/voice-message/hello-gran.mp3", "resident-1/image/garden.jpg", "resident-1/video/birthday.mp4", "resident-2/image/seaside.jpg" })
            {
                var path = Path.Combine(Root, "media", file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "media");
            }

            // MediaRoot points at the files just written, MachineName is empty, and ffmpegFolder
            // is only a relative name.
            TestSettings.Set(new Dictionary<string, string>
            {
                ["ApiBaseUrl"] = Hub.ApiBaseUrl, ["ClientId"] = HubFixture.ClientId, ["ClientSecret"] = HubFixture.ClientSecret, ["Audience"] = "genie-hub",
                ["MachineName"] = "", ["MediaRoot"] = Path.Combine(Root, "media"), ["ffmpegFolder"] = "ffmpeg", ["GenieInfoTimeoutMinutes"] = "2",
                ["MarkMessagesAsOpened"] = "true", ["MarkMemoryAlbumItemsAsViewed"] = "true"
            });

            Sms = new SMSShared();
            Sms.OnStart();
            // Sent through the queue, the way the display sends it, rather than by calling
            // SMSShared.
            new CustomMessageQueue(new CustomMessageQueueArgs { QueueName = MessageQueueType.DisplaySMS })
                .Send(JsonSerializer.Serialize(new DisplayMessage { IsActive = true, DisplayVersion = "1.0.0.0" }));
            // The answer arrives asynchronously on the display queue, so it is polled for.
            WaitFor(() => LastDisplayState()?.State == DisplayStateType.AmbientState);

            // What the controller service sends when it is told the state machine is ready.
            Handset(up: false);
            // In those messages the handset on its cradle is the phone button reported down, and
            // no card is key value 0 with State false.
            KeyOut(0);
        }

        public string Queue(string name) => Path.Combine(Root, "msmq", "private$", name);

        /// <summary>
        /// The engine's in-memory state, which can differ from LastDisplayState, the last state
        /// posted to the display queue.
        /// </summary>
        public IGenieDisplayState State => Sms.StateEngineClient.CurrentDisplayState;

        public static void WaitFor(Func<bool> condition)
        {
            // Checks up to 200 times, 50 ms apart, for about ten seconds, then returns quietly if
            // the condition never held; the caller's assertions report the failure.
            for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
        }

        /// <summary>
        /// The newest state on the display's queue, read as the display reads it.
        /// </summary>
        public GenieDisplayState LastDisplayState()
        {
            // File names begin with zero-padded 19-digit ticks, so ordinal name order is send
            // order: ticks 9 and 10 become ...0009 and ...0010 and still sort right. The files are
            // read, not received, so they stay queued.
            var last = DisplayStateFiles().LastOrDefault();
            return last == null ? null : ReadDisplayState(last);
        }

        public IEnumerable<GenieDisplayState> DisplayStates() => DisplayStateFiles().Select(ReadDisplayState);

        private IEnumerable<string> DisplayStateFiles() =>
            Directory.GetFiles(Queue("genie-sms-display"), "*.msg").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal);

        /// <summary>
        /// Case-insensitive names and field members let the engine's serialized state load into
        /// GenieDisplayState.
        /// </summary>
        private static GenieDisplayState ReadDisplayState(string file) =>
            JsonSerializer.Deserialize<GenieDisplayState>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true });

        /// <summary>
        /// Calls the handler synchronously instead of using the buttons queue, so its effect is
        /// done when this returns.
        /// </summary>
        public void Button(int buttonId) =>
            Sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = JsonSerializer.Serialize(new ButtonMessage { ButtonId = buttonId, State = true }) });

        /// <summary>
        /// A lifted handset is the phone button with State false; on the cradle it is State true.
        /// </summary>
        public void Handset(bool up) =>
            Sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = JsonSerializer.Serialize(new ButtonMessage { ButtonId = ButtonCommands.Phone, State = !up, IsPhone = true }) });

        /// <summary>
        /// State true means a card is inserted, carrying its code and the manager flag.
        /// </summary>
        public void KeyIn(int value, bool isManager = false) =>
            Sms.KeyCardWatcherReceived(this, new MessageEventArgs { MessageBody = JsonSerializer.Serialize(new KeyCardMessage { Value = value, State = true, IsManager = isManager }) });

        public void KeyOut(int value) =>
            Sms.KeyCardWatcherReceived(this, new MessageEventArgs { MessageBody = JsonSerializer.Serialize(new KeyCardMessage { Value = value, State = false }) });

        /// <summary>
        /// Unlike the button helpers, this goes through the media status queue, so its effect comes
        /// later and tests must wait for it.
        /// </summary>
        public void MediaStatus(object status, object data = null) =>
            new CustomMessageQueue(new CustomMessageQueueArgs { QueueName = MessageQueueType.DisplayMediaStatus })
                .Send(JsonSerializer.Serialize(new { Status = status, MediaStatusData = data }));

        public void Dispose() => Hub.Dispose();
    }
}
