/*
 * Drives the kiosk state engine through a shared KioskFixture: each test feeds in key cards,
 * buttons, handset and media status events, then checks the display states the fixture recorded,
 * the engine's current state and the JSON the Hub fixture stores. xUnit builds a new instance of
 * this class for every test but shares one fixture across the class, so the constructor returns
 * the engine to ambient mode before each test. Several tests reach private fields of
 * StateEngineClient by reflection (the info timer, the timeout minutes and the static API request)
 * and reset them in finally blocks. Asynchronous effects are awaited by polling with
 * KioskFixture.WaitFor, and tests run one at a time because parallel runs are disabled for the
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.StateMachineEngine;
using Xunit;

namespace SELDELOR.Genie.Tests
{
    /// <summary>
    /// The kiosk flows through SMSShared, fed through its queue callbacks as the service runs it.
    /// </summary>
    public class StateMachineTests : IClassFixture<KioskFixture>
    {
        /// <summary>
        /// One fixture is shared by every test in the class, so engine state carries over from test
        /// to test unless it is reset.
        /// </summary>
        private readonly KioskFixture _kiosk;

        public StateMachineTests(KioskFixture kiosk)
        {
            _kiosk = kiosk;
            // Every test starts from ambient mode; without this, a session or info view left by
            // the previous test would change what the next test sees.
            kiosk.Sms.StateEngineClient.ChangeStateToAmbientMode();
        }

        /// <summary>
        /// A shortcut to the fixture's current state object, which is read directly rather than
        /// through the recorded display messages.
        /// </summary>
        private IGenieDisplayState State => _kiosk.State;

        [Fact]
        public void DisplayReadyBootstrapsTheKioskFromTheHubAndEngagesTheController()
        {
            // The first recorded display state comes from startup, before the test sends any
            // input.
            var ambient = _kiosk.DisplayStates().First();
            Assert.Equal(KioskModeType.Ambient, ambient.Kiosk.Mode);
            Assert.Equal("Rose Wing Kiosk", ambient.Kiosk.Name);
            Assert.Equal(3, ambient.Kiosk.ResidentProfiles.Count);

            // Controller messages are files in the queue folder, and sorting them by file name is
            // taken as their send order: the kiosk must report not ready first and ready
            // afterwards.
            var controllerMessages = Directory.GetFiles(_kiosk.Queue("genie-sms-controller")).OrderBy(f => f).Select(File.ReadAllText);
            Assert.Equal(new[] { "{\"IsReady\":false}", "{\"IsReady\":true}" }, controllerMessages);
        }

        [Fact]
        public void ResidentKeyInGivesTheWelcomeWithMessagesUsersAndAlbums()
        {
            // Key card 5 belongs to the resident whose messages, contacts and albums are checked
            // below.
            _kiosk.KeyIn(5);

            var welcome = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.WelcomeState, welcome.State);
            Assert.Equal(KioskModeType.Resident, welcome.Kiosk.Mode);
            Assert.False(welcome.Kiosk.IsActivating);
            Assert.Equal("Margaret Hill", welcome.Resident.Name);
            Assert.Equal(new[] { 11, 12, 13 }, welcome.Resident.Messages.Select(m => m.Id).OrderBy(id => id));
            // Message 12 is the audio message; the phone book test later plays it through media
            // status events.
            Assert.Equal(ResidentMediaContentType.Audio, welcome.Resident.Messages.Single(m => m.Id == 12).MessageContent);
            Assert.Equal(2, welcome.Resident.Users.Count);
            Assert.Equal(new[] { 31, 32 }, welcome.Resident.MemoryAlbumCollection.MemoryAlbums.Select(a => a.Id));
        }

        [Fact]
        public void UnknownKeyShowsTheUnrecognizedKeyInAmbient()
        {
            // Card 777 matches no resident, so the engine stays in ambient mode and only flags the
            // card as unrecognized.
            _kiosk.KeyIn(777);

            Assert.True(_kiosk.LastDisplayState().Kiosk.UnrecognizedKeyCardId);
            Assert.Equal(DisplayStateType.AmbientState, State.State);
            Assert.Null(State.Resident);
        }

        [Fact]
        public void KeyOutEndsTheSessionLogsTheDeactivationAndReturnsToAmbient()
        {
            _kiosk.KeyIn(12);
            Assert.Equal("Arthur Jones", State.Resident.Name);

            _kiosk.KeyOut(12);

            Assert.Equal(DisplayStateType.AmbientState, _kiosk.LastDisplayState().State);
            Assert.Null(State.Resident);
            // Resident index 1 in the Hub's stored list is the one behind card 12; the key out
            // must add a deactivation activity of type 2 to the end of their activity list.
            var activity = _kiosk.Hub.State["residents"][1]["Activities"].AsArray().Last();
            Assert.Equal(2, (int)activity["ActivityType"]);
            Assert.Equal("Resident Key Out", (string)activity["Data"]["deactivationMethod"]);
        }

        [Fact]
        public void ManagerKeyGivesTheManagerViewAndGoImpersonatesTheSelectedResident()
        {
            _kiosk.KeyIn(0, isManager: true);

            var manager = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.KioskManagerActivationState, manager.State);
            Assert.Equal(KioskModeType.Manager, manager.Kiosk.Mode);
            // The manager view opens with resident id 1 selected, so the CheckIn (Go) press that
            // follows starts a session as that resident.
            Assert.Equal(1, manager.Kiosk.ResidentProfiles.Single(r => r.IsSelected).ResidentId);

            _kiosk.Button(ButtonCommands.CheckIn);

            Assert.Equal(DisplayStateType.WelcomeState, _kiosk.LastDisplayState().State);
            // A session started from the manager view is flagged as impersonating.
            Assert.True(State.Kiosk.IsImpersonating);
            Assert.Equal("Margaret Hill", State.Resident.Name);
        }

        [Fact]
        public void GoShowsTheNewMessagesSummaryThenTheNewMessages()
        {
            _kiosk.KeyIn(12);
            // From the welcome, Go first shows a per-user summary of new messages; a second Go
            // opens the first new message.
            _kiosk.Button(ButtonCommands.CheckIn);

            var summary = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.NewMessagesState, summary.State);
            Assert.Equal(1, summary.Resident.NewMessagesSummary.Users.Single(u => u.UserId == "auth0|103").NewMessageCount);

            _kiosk.Button(ButtonCommands.CheckIn);

            var message = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.UserMessageState, message.State);
            Assert.Equal(21, message.Resident.MessageViewer.SelectedMessageId);
            // Opening a message must also mark it as opened in the Hub's stored messages.
            Assert.True((bool)_kiosk.Hub.State["messages"].AsArray().Single(m => (int)m["Id"] == 21)["IsOpened"]);
        }

        [Fact]
        public void NextMovesTheMessageViewerToTheNextMessageWhichTheHubShowsOpened()
        {
            _kiosk.KeyIn(5);
            _kiosk.Button(ButtonCommands.CheckIn);
            // Two Go presses reach the first message, and CheckOut then works as Next.
            _kiosk.Button(ButtonCommands.CheckIn);
            var first = _kiosk.LastDisplayState().Resident.MessageViewer.SelectedMessageId;

            _kiosk.Button(ButtonCommands.CheckOut);

            var second = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.UserMessageState, second.State);
            Assert.NotEqual(first, second.Resident.MessageViewer.SelectedMessageId);
            Assert.True((bool)_kiosk.Hub.State["messages"].AsArray().Single(m => (int)m["Id"] == second.Resident.MessageViewer.SelectedMessageId)["IsOpened"]);
        }

        [Fact]
        public void PhoneBookListsTheContactsAndNextWalksThroughThemBackToTheWelcome()
        {
            _kiosk.KeyIn(5);
            _kiosk.Button(ButtonCommands.PhoneBook);

            var phoneBook = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.PhoneBookState, phoneBook.State);
            // The first contact owns messages 11 and 13, so message 12 belongs to the second
            // contact, which one Next selects.
            Assert.Equal(new[] { 11, 13 }, phoneBook.Resident.PhoneBook.Users[0].MessageIds);
            Assert.Equal("auth0|101", phoneBook.Resident.Users.Single(u => u.IsSelected).Id);

            _kiosk.Button(ButtonCommands.CheckOut);
            Assert.Equal("auth0|102", _kiosk.LastDisplayState().Resident.Users.Single(u => u.IsSelected).Id);

            // Go on the second contact opens its message 12, the audio message.
            _kiosk.Button(ButtonCommands.CheckIn);
            Assert.Equal(DisplayStateType.UserMessageState, State.State);
            Assert.Equal(12, State.Resident.MessageViewer.SelectedMessageId);

            // The voice message: Next pauses it while it plays, and its end brings the replay prompt.
            _kiosk.MediaStatus(MediaStatusType.Started);
            // Media status events are handled asynchronously, so the test polls until the viewer
            // reports Playing before it presses Next.
            KioskFixture.WaitFor(() => _kiosk.LastDisplayState().Resident.MessageViewer.SelectedMessageMediaStatus == MediaStatusType.Playing);
            _kiosk.Button(ButtonCommands.CheckOut);
            Assert.Equal(MediaStatusType.Paused, _kiosk.LastDisplayState().Resident.MessageViewer.SelectedMessageMediaStatus);

            _kiosk.MediaStatus(MediaStatusType.Ended);
            // When the audio ends, the viewer asks whether to replay it.
            KioskFixture.WaitFor(() => _kiosk.LastDisplayState().Resident.MessageViewer.AskToReplayMedia);
            Assert.True(_kiosk.LastDisplayState().Resident.MessageViewer.AskToReplayMedia);

            // PhoneBook leaves the replay prompt for the phone book, and two Next presses from
            // there end on the welcome.
            _kiosk.Button(ButtonCommands.PhoneBook);
            _kiosk.Button(ButtonCommands.CheckOut);
            _kiosk.Button(ButtonCommands.CheckOut);
            Assert.Equal(DisplayStateType.WelcomeState, _kiosk.LastDisplayState().State);
        }

        [Fact]
        public void AlbumsButtonSelectsTheFirstAlbumAndGoOpensItsItems()
        {
            _kiosk.KeyIn(5);
            _kiosk.Button(ButtonCommands.Albums);

            var albums = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.MemoryAlbumListState, albums.State);
            // Album 31 is first in the resident's list, and the Albums button selects the first
            // album.
            Assert.Equal(31, albums.Resident.MemoryAlbumCollection.MemoryAlbums.Single(a => a.IsSelected).Id);

            _kiosk.Button(ButtonCommands.CheckIn);

            var item = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.MemoryAlbumItemState, item.State);
            Assert.Contains(item.Resident.MemoryAlbumCollection.MemoryAlbums[0].AlbumMediaItems, i => i.IsSelected);
        }

        [Fact]
        public void AResidentWithoutAlbumsGetsTheStaticTextsThenTheWelcome()
        {
            // Card 21's resident has no albums, so the Albums button shows static texts instead of
            // an album list.
            _kiosk.KeyIn(21);
            _kiosk.Button(ButtonCommands.Albums);

            var text = _kiosk.LastDisplayState();
            Assert.Equal(DisplayStateType.TextState, text.State);
            Assert.Equal(StaticTextType.NoMemoryAlbumsChooseAnother, text.Resident.StaticTextViewer.TextTypes[0].StaticText);

            // One Next moves CurrentIndex from 0 to 1, and the following Next leaves the texts for
            // the welcome.
            _kiosk.Button(ButtonCommands.CheckOut);
            Assert.Equal(1, _kiosk.LastDisplayState().Resident.StaticTextViewer.CurrentIndex);
            _kiosk.Button(ButtonCommands.CheckOut);
            Assert.Equal(DisplayStateType.WelcomeState, _kiosk.LastDisplayState().State);
        }

        [Fact]
        public void InfoFromAmbientShowsTheInfoViewWithItsTimeoutAndTheManualList()
        {
            // In ambient mode, Info opens the info view and arms a timer that ends it.
            _kiosk.Button(ButtonCommands.Info);

            Assert.Equal(DisplayStateType.GenieInfoState, _kiosk.LastDisplayState().State);
            var timer = InfoTimer();
            Assert.True(timer != null && timer.Enabled, "the info view has no timeout");
            // The interval is in milliseconds: a two-minute timeout is 2 × 60000 = 120000 ms.
            Assert.Equal(2 * 60000, timer.Interval);

            // A second Info opens the manuals list; Next selects manual 2, and Go opens its media
            // item.
            _kiosk.Button(ButtonCommands.Info);
            Assert.Equal(DisplayStateType.GenieInfoManualsState, _kiosk.LastDisplayState().State);
            _kiosk.Button(ButtonCommands.CheckOut);
            Assert.Equal(2, _kiosk.LastDisplayState().Kiosk.GenieManualMedia.Single(m => m.IsSelected).Id);
            _kiosk.Button(ButtonCommands.CheckIn);
            Assert.Equal(DisplayStateType.GenieInfoManualMediaItemState, _kiosk.LastDisplayState().State);
        }

        [Fact]
        public void InfoTimersArmedBeforeAResidentSessionAreCancelled()
        {
            // The timer field is read after every press because the engine may replace the timer
            // object. Three Info presses and a CheckIn cycle through the info views and back to
            // ambient.
            var timers = new System.Collections.Generic.List<System.Timers.Timer>();
            foreach (var button in new[] { ButtonCommands.Info, ButtonCommands.Info, ButtonCommands.Info, ButtonCommands.CheckIn })
            {
                _kiosk.Button(button);
                timers.Add(InfoTimer());
            }
            Assert.Equal(DisplayStateType.AmbientState, _kiosk.LastDisplayState().State);

            // The key-in must disable every timer armed along the way and clear the field, so that
            // no earlier timeout can end the session.
            _kiosk.KeyIn(12);

            Assert.Equal(KioskModeType.Resident, State.Kiosk.Mode);
            Assert.Null(InfoTimer());
            Assert.DoesNotContain(timers, t => t != null && t.Enabled);
        }

        [Fact]
        public void AnInfoTimerLeftArmedByACardPulledInTheInfoViewDoesNotEndTheNextSession()
        {
            _kiosk.Button(ButtonCommands.Info);
            // This keeps the timer armed by the info view; the key-in, key-out and key-in that
            // follow must stop it from acting on the later session.
            var timer = InfoTimer();
            _kiosk.KeyIn(12);
            _kiosk.KeyOut(12);
            _kiosk.KeyIn(12);
            Assert.Equal(KioskModeType.Resident, State.Kiosk.Mode);

            // The info timeout, shortened, runs out during the session.
            if (timer.Enabled) timer.Interval = 50;
            // Sleeping ten times the 50 ms interval gives a timer that is still enabled time to
            // fire, and the session must survive it.
            System.Threading.Thread.Sleep(500);

            Assert.Equal(KioskModeType.Resident, State.Kiosk.Mode);
            Assert.Equal(DisplayStateType.WelcomeState, _kiosk.LastDisplayState().State);
        }

        [Fact]
        public void AnInfoTimeoutSetToZeroFallsBackToFiveMinutes()
        {
            // The timeout is set to 0 both in appSettings and in the engine's private minutes
            // field.
            var minutes = typeof(StateEngineClient).GetField("_genieInfoTimeoutMinutes", BindingFlags.NonPublic | BindingFlags.Instance);
            TestSettings.Set(new Dictionary<string, string> { ["GenieInfoTimeoutMinutes"] = "0" });
            minutes.SetValue(_kiosk.Sms.StateEngineClient, 0);
            try
            {
                _kiosk.Button(ButtonCommands.Info);

                Assert.Equal(DisplayStateType.GenieInfoState, _kiosk.LastDisplayState().State);
                // A zero timeout falls back to five minutes: 5 × 60000 = 300000 ms.
                Assert.Equal(5 * 60000, InfoTimer().Interval);
            }
            finally
            {
                // This sets the setting back to 2 minutes, the value the two-minute info test
                // expects, and zeroes the field again as the test did.
                TestSettings.Set(new Dictionary<string, string> { ["GenieInfoTimeoutMinutes"] = "2" });
                minutes.SetValue(_kiosk.Sms.StateEngineClient, 0);
            }
        }

        [Fact]
        public void AnOfflineKioskWithACorruptSavedStateShowsTheKeyAsUnrecognized()
        {
            // _apiRequest is static, so replacing it affects every StateEngineClient in the
            // process until the finally block puts the online one back.
            var apiRequest = typeof(StateEngineClient).GetField("_apiRequest", BindingFlags.NonPublic | BindingFlags.Static);
            var online = apiRequest.GetValue(null);
            // A truncated JSON file stands in for resident 12's saved state, so reading it from
            // disk cannot succeed.
            var savedState = Path.Combine(Path.GetTempPath(), "GenieResidentState12.json");
            File.WriteAllText(savedState, "{\"Id\":");
            // The .invalid top-level domain never resolves, so every Hub request fails.
            const string offlineUrl = "http://genie-hub.invalid/api/";
            apiRequest.SetValue(null, new ApiRequest(offlineUrl, new ApiTokenConfigDTO { ApiBaseUrl = offlineUrl, ClientId = HubFixture.ClientId, ClientSecret = HubFixture.ClientSecret, Audience = "genie-hub" }));
            try
            {
                _kiosk.KeyIn(12);

                // With no Hub and no readable saved state, the card counts as unrecognized and no
                // session opens.
                Assert.True(_kiosk.LastDisplayState().Kiosk.UnrecognizedKeyCardId);
                Assert.Null(State.Resident);
            }
            finally
            {
                apiRequest.SetValue(null, online);
                File.Delete(savedState);
            }
        }

        [Fact]
        public void AClientIsCreatedWithoutAnFfmpegFolderSetting()
        {
            // This reuses the engine's existing API request, so the new client needs no Hub setup
            // of its own.
            var apiRequest = (IApiRequest)typeof(StateEngineClient).GetField("_apiRequest", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Construction must succeed with ffmpegFolder null; the finally block restores the
            // folder name that the other tests rely on.
            TestSettings.Set(new Dictionary<string, string> { ["ffmpegFolder"] = null });
            try
            {
                Assert.NotNull(new StateEngineClient(apiRequest, State.Kiosk, null));
            }
            finally
            {
                TestSettings.Set(new Dictionary<string, string> { ["ffmpegFolder"] = "ffmpeg" });
            }
        }

        /// <summary>
        /// Reads the engine's private info timer; the result can be null, as it is after a key-in.
        /// </summary>
        private System.Timers.Timer InfoTimer() =>
            (System.Timers.Timer)typeof(StateEngineClient).GetField("_genieInfoModeTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_kiosk.Sms.StateEngineClient);

        [Fact]
        public void PromotionalMediaPausesAndItsEndReturnsToTheInfoView()
        {
            // Next in ambient mode starts the promotional media.
            _kiosk.Button(ButtonCommands.CheckOut);
            Assert.Equal(DisplayStateType.PromotionalState, _kiosk.LastDisplayState().State);

            // A Paused event is stored on the first promotional media item, and the Ended event
            // that follows returns to the info view.
            _kiosk.MediaStatus(MediaStatusType.Paused);
            KioskFixture.WaitFor(() => State.Kiosk.GeniePromotionalMedia[0].MediaPlayerStatus == MediaStatusType.Paused);
            Assert.Equal(MediaStatusType.Paused, State.Kiosk.GeniePromotionalMedia[0].MediaPlayerStatus);

            _kiosk.MediaStatus(MediaStatusType.Ended);
            KioskFixture.WaitFor(() => _kiosk.LastDisplayState().State == DisplayStateType.GenieInfoState);
            Assert.Equal(DisplayStateType.GenieInfoState, _kiosk.LastDisplayState().State);
        }

        [Fact]
        public void HandsetUpInThePhoneBookRecordsAVoiceMessageThatReachesTheHub()
        {
            _kiosk.KeyIn(5);
            _kiosk.Button(ButtonCommands.PhoneBook);
            // Lifting the handset in the phone book starts a message to the selected contact,
            // which is the first one.
            _kiosk.Handset(up: true);

            Assert.Equal(DisplayStateType.SendMessageToUserState, _kiosk.LastDisplayState().State);
            Assert.Equal("auth0|101", State.Resident.SendMessageToUser.UserId);

            var wav = Path.Combine(_kiosk.Root, "reply.wav");
            // ffmpeg writes a one-second sine tone as the recorded reply; WaitForExit makes sure
            // the file is complete before it is sent.
            Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -f lavfi -i sine=d=1 \"{wav}\"") { UseShellExecute = false }).WaitForExit();
            // ResidentMessageSent passes the WAV path to the engine, and the upload reaches the
            // Hub as reply.mp3, so the test polls for that file.
            _kiosk.MediaStatus(MediaStatusType.ResidentMessageSent, wav);
            KioskFixture.WaitFor(() => File.Exists(Path.Combine(_kiosk.Hub.UploadsFolder, "reply.mp3")));

            Assert.True(File.Exists(Path.Combine(_kiosk.Hub.UploadsFolder, "reply.mp3")), "no voice message was uploaded");
            var upload = _kiosk.Hub.State["uploadedVoiceMessages"][0];
            Assert.Equal("auth0|101", (string)upload["userId"]);
            // The Hub stores the resident id as the string "1".
            Assert.Equal("1", (string)upload["residentId"]);
            Assert.True(State.Resident.SendMessageToUser.IsSent);

            // Putting the handset down returns to the phone book.
            _kiosk.Handset(up: false);
            Assert.Equal(DisplayStateType.PhoneBookState, _kiosk.LastDisplayState().State);
        }

        [Fact]
        public void KillDisplayButtonSendsTheShutdownState()
        {
            _kiosk.Button(ButtonCommands.Kill);

            Assert.Equal(DisplayStateType.Shutdown, _kiosk.LastDisplayState().State);
        }
    }
}
