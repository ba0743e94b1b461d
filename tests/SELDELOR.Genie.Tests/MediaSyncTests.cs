/*
 * Runs the media sync engine once per case against a fresh blob store and a Hub script started
 * with that storage. It then checks the files under a temp media root and the kiosk record in the
 * hub state. xUnit builds a new instance per test, so each test gets its own storage and media
 * root, both removed in Dispose. Hubs are started and disposed inside each test, some with changed
 * data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using SELDELOR.Genie.MediaSync;
using Xunit;

namespace SELDELOR.Genie.Tests
{
    public class MediaSyncTests : IDisposable
    {
        private readonly AzuriteFixture _storage = new AzuriteFixture();
        private readonly string _mediaRoot = Path.Combine(Path.GetTempPath(), "genie-media-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _storage.Dispose();
            if (Directory.Exists(_mediaRoot)) Directory.Delete(_mediaRoot, true);
        }

        /// <summary>
        /// The hub is given the same storage as the engine, so the blobs it lists are the ones the
        /// engine downloads.
        /// </summary>
        private HubFixture StartHub(Action<JsonNode> changeData = null) => HubFixture.Start(changeData, _storage.ConnectionString);

        /// <summary>
        /// One sync run as the Sync program makes it.
        /// </summary>
        private Engine RunSync(HubFixture hub, string machineName = "")
        {
            // The settings the engine reads. MaxFileSize is 50,000,000 bytes, and the oversized
            // video in the hub data is expected to exceed it.
            TestSettings.Set(new Dictionary<string, string>
            {
                ["ApiBaseUrl"] = hub.ApiBaseUrl, ["ClientId"] = HubFixture.ClientId, ["ClientSecret"] = HubFixture.ClientSecret,
                ["Audience"] = "genie-hub", ["MachineName"] = machineName, ["ResidentId"] = "", ["MediaRoot"] = _mediaRoot,
                ["ffmpegFolder"] = "ffmpeg", ["MaxFileSize"] = "50000000", ["MaxManualSize"] = "2000000000",
                ["StorageConnectionString"] = _storage.ConnectionString
            });
            // Initialize can leave the engine uninitialized, as it does for a machine the hub does
            // not know.
            var engine = new Engine { UseJsonData = false, IntervalAssets = 600 };
            engine.Initialize();
            // An uninitialized engine runs no sync and records no sync date, which the
            // unknown-kiosk test relies on.
            if (!engine.IsInitialized) return engine;
            engine.SyncAssets();
            engine.SyncMedia();
            // Recording the sync date is the last step; the kiosk's IsModified flag and
            // MediaSyncDate in the hub state are checked after it.
            engine.UpdateSyncDate(DateTime.Now);
            return engine;
        }

        /// <summary>
        /// Turns hub-style forward-slash paths into local paths under the media root.
        /// </summary>
        private string Media(string path) => Path.Combine(_mediaRoot, path.Replace('/', Path.DirectorySeparatorChar));

        [Fact]
        public void SyncBringsTheListedMediaAndRemovesWhatTheHubNoLongerLists()
        {
            // Local content the hub does not list: a whole container, and one file in a listed
            // container. Both are expected to be removed.
            Directory.CreateDirectory(Media("old-container/image"));
            File.WriteAllText(Media("old-container/image/gone.jpg"), "x");
            Directory.CreateDirectory(Media("resident-1/image"));
            File.WriteAllText(Media("resident-1/image/removed.jpg"), "x");

            using (var hub = StartHub())
            {
                RunSync(hub);

                foreach (var file in new[]
                         {
                             "assets/genie/logo.png", "assets/user/101/small/u101.jpg", "assets/user/101/large/u101.jpg",
                             "assets/resident/2/picture/resident.jpg", "assets/resident/2/picture/large/resident.jpg",
                             "resident-1/image/garden.jpg", "resident-1/image/thumbnail/garden.jpg",
                             "resident-1/video/birthday.mp4", "resident-1/video/thumbnail/large/birthday.jpg",
                             "manuals/video/how-to-use-genie.mp4", "ambient/image/sunrise.jpg"
                         })
                {
                    Assert.True(File.Exists(Media(file)), file);
                }

                var mp3 = File.ReadAllBytes(Media("resident-1/voice-message/hello-gran.mp3"));
                // An mp3 starts with the 'I' of an ID3 tag or with a 0xFF frame-sync byte, and
                // more than 100 bytes shows that a real file was written.
                Assert.True(mp3.Length > 100 && (mp3[0] == 'I' || mp3[0] == 0xFF), "not an mp3");
                // No .m4a file may be left next to the mp3.
                Assert.False(File.Exists(Media("resident-1/voice-message/hello-gran.m4a")));
                // The oversized video exceeds the 50,000,000-byte MaxFileSize and is skipped.
                Assert.False(File.Exists(Media("resident-2/video/huge-film.mp4")), "a blob over the size limit is skipped");
                Assert.False(Directory.Exists(Media("old-container")));
                Assert.False(File.Exists(Media("resident-1/image/removed.jpg")));

                var kiosk = hub.State["kiosks"][0];
                // A run without errors clears IsModified and sets MediaSyncDate, which is checked
                // to fall within the last five minutes.
                Assert.False((bool)kiosk["IsModified"]);
                Assert.True(DateTimeOffset.Parse((string)kiosk["MediaSyncDate"]) > DateTimeOffset.Now.AddMinutes(-5));
            }
        }

        [Fact]
        public void AnAssetIsFetchedAgainOnlyWhenChangedSinceTheLastSync()
        {
            Directory.CreateDirectory(Media("assets/genie"));
            File.WriteAllText(Media("assets/genie/logo.png"), "stale");
            File.WriteAllText(Media("assets/genie/contact.jpg"), "stale");

            // With the last sync date a day in the future, no asset counts as changed since then,
            // so the stale logo stays.
            using (var hub = StartHub(d => d["kiosks"][0]["MediaSyncDate"] = DateTimeOffset.Now.AddDays(1).ToString("o")))
            {
                RunSync(hub);
                Assert.Equal("stale", File.ReadAllText(Media("assets/genie/logo.png")));
            }

            // With an early sync date, the logo counts as changed and is downloaded over the stale
            // copy.
            using (var hub = StartHub(d => d["kiosks"][0]["MediaSyncDate"] = "2020-01-01T00:00:00+00:00"))
            {
                RunSync(hub);
                Assert.NotEqual("stale", File.ReadAllText(Media("assets/genie/logo.png")));
            }
        }

        [Fact]
        public void KioskStatusIsNotResetAfterARunWithAnError()
        {
            // A media entry that storage holds no blob for, so the run ends with an error.
            var missing = new JsonObject { ["ContainerName"] = "resident-1", ["MediaPath"] = "image", ["Filename"] = "missing.jpg", ["Size"] = 10 };
            using (var hub = StartHub(d => d["kiosks"][0]["Media"].AsArray().Add(missing)))
            {
                RunSync(hub);

                // The error does not stop the other files, but IsModified stays true.
                Assert.True(File.Exists(Media("resident-1/image/garden.jpg")));
                Assert.True((bool)hub.State["kiosks"][0]["IsModified"]);
            }
        }

        [Fact]
        public void AResidentWithoutALargePictureDoesNotStopTheOthers()
        {
            // Removes the x-large picture of the first resident in the data.
            using (var hub = StartHub(d => d["residents"][0]["Pictures"].AsObject().Remove("x-large")))
            {
                RunSync(hub);

                // That resident gets no picture, while the second resident's pictures still
                // arrive.
                Assert.False(File.Exists(Media("assets/resident/1/picture/resident.jpg")));
                Assert.True(File.Exists(Media("assets/resident/2/picture/large/resident.jpg")));
            }
        }

        [Fact]
        public void AnUnknownKioskIsNotInitializedSoNothingIsSynced()
        {
            using (var hub = StartHub())
            {
                // A machine name that the hub does not know.
                var engine = RunSync(hub, "unknown-kiosk");

                Assert.False(engine.IsInitialized);
                // Nothing was written, not even the media root folder, and the kiosk keeps the
                // sync date from its data.
                Assert.False(Directory.Exists(_mediaRoot));
                Assert.Equal("2026-01-01T00:00:00+00:00", (string)hub.State["kiosks"][0]["MediaSyncDate"]);
            }
        }
    }
}
