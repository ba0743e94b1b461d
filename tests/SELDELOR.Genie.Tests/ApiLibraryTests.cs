/*
 * Exercises the token engine, the ApiRequest facade and the individual API clients against one
 * running Hub API process on a local port. Each test builds its own engine or ApiRequest from the
 * fixture's base URL and credentials and calls the library. It then checks either the returned
 * objects or the hub's state file, which records what the library sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using SELDELOR.Genie.ApiClient.Clients;
using SELDELOR.Genie.ApiClient.Models;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.TokenService;
using Xunit;

namespace SELDELOR.Genie.Tests
{
    /// <summary>
    /// xUnit creates one HubFixture for the whole class, so hub state written by one test, such as
    /// a view date or an upload, is still there for the tests that run after it.
    /// </summary>
    public class ApiLibraryTests : IClassFixture<HubFixture>
    {
        private readonly HubFixture _hub;

        public ApiLibraryTests(HubFixture hub) => _hub = hub;

        /// <summary>
        /// Passing another secret gives a config that the hub should refuse; the audience is fixed.
        /// </summary>
        private ApiTokenConfig TokenConfig(string secret = HubFixture.ClientSecret) =>
            new ApiTokenConfig { ApiBaseUrl = _hub.ApiBaseUrl, ClientId = HubFixture.ClientId, ClientSecret = secret, Audience = "genie-hub" };

        /// <summary>
        /// ApiRequest gets the base URL both as its own argument and inside the credentials DTO,
        /// and both point at the shared hub.
        /// </summary>
        private ApiRequest NewApiRequest() => new ApiRequest(_hub.ApiBaseUrl, new ApiTokenConfigDTO
        {
            ApiBaseUrl = _hub.ApiBaseUrl, ClientId = HubFixture.ClientId, ClientSecret = HubFixture.ClientSecret, Audience = "genie-hub"
        });

        [Fact]
        public void TokenEngineObtainsTokenAndKeepsItWhileValid()
        {
            var engine = new Engine(TokenConfig());
            var token = engine.GetAccessToken();

            Assert.False(string.IsNullOrEmpty(token));
            // Equal strings mean the first token was reused; a fresh fetch yields a different
            // string, which the ten-minute test relies on.
            Assert.Equal(token, engine.GetAccessToken());
        }

        [Fact]
        public void TokenEngineGivesNoTokenForWrongSecret()
        {
            // A refused request yields null from GetAccessToken, not an exception.
            Assert.Null(new Engine(TokenConfig("wrong")).GetAccessToken());
        }

        [Fact]
        public void TokenEngineFetchesAgainWithinTenMinutesOfExpiry()
        {
            // A private hub with a 600-second token lifetime. 600 s is exactly ten minutes, so a
            // token is inside the refresh window from the moment it is issued, and the next call
            // must fetch another.
            using (var hub = HubFixture.Start(d => d["tokenLifetimeSeconds"] = 600))
            {
                var engine = new Engine(new ApiTokenConfig { ApiBaseUrl = hub.ApiBaseUrl, ClientId = HubFixture.ClientId, ClientSecret = HubFixture.ClientSecret });
                var first = engine.GetAccessToken();

                Assert.False(string.IsNullOrEmpty(first));
                Assert.NotEqual(first, engine.GetAccessToken());
            }
        }

        [Fact]
        public void StartupInfoReturnsTheKioskOfThisMachine()
        {
            // The machine name and version are sent as startup data; the hub answers with the
            // kiosk it has for that machine and stores what it received as LastStartup.
            var result = NewApiRequest().StartupInfo("localhost", "1.0.0.0");

            Assert.Null(result.ErrorSeverity);
            Assert.Equal(1, result.Kiosk.Id);
            Assert.Equal("Rose Wing Kiosk", result.Kiosk.Name);
            // State is re-read from the hub's state file, so these checks see what the call sent,
            // including a Windows version and an IP address that were not among its arguments.
            var sent = _hub.State["kiosks"][0]["LastStartup"];
            Assert.Equal("1.0.0.0", (string)sent["Version"]);
            Assert.Equal("10", (string)sent["WindowsVersion"]);
            Assert.Equal("127.0.0.1", (string)sent["IPAddress"]);
        }

        [Fact]
        public void ResidentActivationAndTheResidentsListCallsReturnMessagesUsersAndAlbums()
        {
            // One activation call returns messages, users and albums together. The second half
            // fetches the same lists through the separate clients and expects the same ids in the
            // same order.
            var result = NewApiRequest().GetResidentActivationInfo(1, 1, 5);

            Assert.True(result.ResidentActivated);
            Assert.Equal("voice-message/hello-gran.mp3", result.Messages.Single(m => m.Id == 12).MessageBlobs[0].BlobName);
            Assert.Equal(new[] { "auth0|101", "auth0|102" }, result.Users.Select(u => u.Id).OrderBy(id => id));
            Assert.Equal(new[] { 31, 32 }, result.Playlists.Select(p => p.Id).OrderBy(id => id));
            // An album item with no view date must arrive as null.
            Assert.Null(result.Playlists[0].PlaylistBlobs[0].LastViewDate);

            // A token from the engine lets the clients be called directly, without ApiRequest.
            var token = new Engine(TokenConfig()).GetAccessToken();
            Assert.Equal(result.Messages.Select(m => m.Id), new MessagesClient(_hub.ApiBaseUrl, token).GetByResident(1, 5).Messages.Select(m => m.Id));
            Assert.Equal(result.Users.Select(u => u.Id), new UsersClient(_hub.ApiBaseUrl, token).GetForResident(1).Users.Select(u => u.Id));
            Assert.Equal(result.Playlists.Select(p => p.Id), new ResidentPlaylistsClient(_hub.ApiBaseUrl, token).Get(1).Playlists.Select(p => p.Id));
        }

        [Fact]
        public void AlbumItemViewedIsRecorded()
        {
            // The async call is waited on so that the hub's state file is updated before it is
            // read.
            NewApiRequest().MarkMediaAsViewedAsync(304).Wait();

            Assert.NotNull(_hub.State["playlists"][2]["PlaylistBlobs"][0]["LastViewDate"]);
        }

        [Fact]
        public void VoiceMessageIsUploadedForTheUser()
        {
            // The file sits in the hub's temp folder; four known bytes make the hub-side copy easy
            // to compare.
            var wav = Path.Combine(_hub.Folder, "reply.mp3");
            File.WriteAllBytes(wav, new byte[] { 1, 2, 3, 4 });

            NewApiRequest().UploadVoiceMessageFile(new VoiceMessageParams
            {
                ResidentId = 1, UserId = "auth0|101", MessageTypeId = 2, MessageThreadId = 7, Subject = "ResidentVM",
                Description = "Reply", DeviceInfo = "localhost", FilePath = wav, VoiceFilename = "reply.mp3"
            });

            // The hub stores the upload under its uploads folder by the given file name and
            // records the form fields as strings, hence "7" for the thread id.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(Path.Combine(_hub.UploadsFolder, "reply.mp3")));
            var upload = _hub.State["uploadedVoiceMessages"][0];
            Assert.Equal("auth0|101", (string)upload["userId"]);
            Assert.Equal("7", (string)upload["messageThreadId"]);
        }

        [Fact]
        public void ClientsMapUnauthorizedToSecurityExceptionAndOtherFailuresToApplicationException()
        {
            // A token the hub does not accept is an authorization failure and must surface as
            // SecurityException.
            Assert.Throws<SecurityException>(() => new GenieSyncClient(_hub.ApiBaseUrl, "not-a-token").GetAssets());

            var token = new Engine(TokenConfig()).GetAccessToken();
            // With a valid token, a failing status request surfaces as ApplicationException
            // instead.
            Assert.Throws<ApplicationException>(() => new GenieSyncClient(_hub.ApiBaseUrl, token).GetKioskStatus(404));
        }

        [Fact]
        public void AnUnresolvableHubHostIsReportedAsOffline()
        {
            // The .invalid top-level name is reserved and never resolves, so the call fails at
            // name lookup, which the client must report as GenieInternetConnectionException.
            Assert.Throws<GenieInternetConnectionException>(() => new GenieSyncClient("http://genie-hub.invalid/api/", "token").GetAssets());
        }
    }
}
