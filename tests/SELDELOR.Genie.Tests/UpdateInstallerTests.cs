/*
 * Runs the built update installer as a separate process against a Hub fixture and a local blob
 * storage fixture. It then checks which update levels the Hub records and what the installer wrote
 * to its event log. Each test gets a fresh storage fixture and a fresh temporary folder, and both
 * are removed in Dispose. RunInstaller copies the build output into that folder, points its config
 * at the fixtures and waits for the process to exit. A level counts as installed when its install
 * script leaves a marker file and the Hub moves the level from pending to installed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace SELDELOR.Genie.Tests
{
    /// <summary>
    /// Runs the update installer program under Xvfb against the Hub stand-in and Azurite.
    /// </summary>
    public class UpdateInstallerTests : IDisposable
    {
        private readonly AzuriteFixture _storage = new AzuriteFixture();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "genie-installer-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _storage.Dispose();
            Directory.Delete(_folder, true);
        }

        private string EventLogText => string.Join("\n", Directory.GetFiles(Path.Combine(_folder, "eventlog"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));

        private void RunInstaller(HubFixture hub)
        {
            // The installer runs from a copy, so its config can be edited without changing the
            // build output.
            var bin = Path.Combine(HubFixture.RepoRoot, "SELDELOR.Genie.UpdateInstaller", "bin", "Debug", "net48");
            var program = Path.Combine(_folder, "program");
            Directory.CreateDirectory(program);
            foreach (var file in Directory.GetFiles(bin)) File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
            var config = Path.Combine(program, "SELDELOR.Genie.UpdateInstaller.exe.config");
            // The default Hub URL and storage connection string in the copied config are replaced
            // with the fixtures' values.
            File.WriteAllText(config, File.ReadAllText(config)
                .Replace("http://127.0.0.1:5080/api/", hub.ApiBaseUrl)
                .Replace("DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:10000/devstoreaccount1;", _storage.ConnectionString));

            var start = new ProcessStartInfo("xvfb-run", $"-a mono \"{Path.Combine(program, "SELDELOR.Genie.UpdateInstaller.exe")}\"") { UseShellExecute = false };
            // The repository's stubs folder comes first on PATH, so its commands are found before
            // any of the same name.
            start.EnvironmentVariables["PATH"] = Path.Combine(HubFixture.RepoRoot, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            // Mono writes event log entries as files under this folder, and EventLogText reads
            // them back.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(_folder, "eventlog");
            start.EnvironmentVariables["GENIE_UPDATE_MARKER"] = Path.Combine(_folder, "installed-3");
            using (var process = Process.Start(start))
            {
                // A two-minute limit (120000 ms) stops a hung installer from blocking the test
                // run.
                Assert.True(process.WaitForExit(120000), "the installer did not close by itself");
            }
        }

        [Fact]
        public void PendingLevelIsDownloadedInstalledAndRecorded()
        {
            using (var hub = HubFixture.Start(null, _storage.ConnectionString))
            {
                RunInstaller(hub);

                Assert.True(File.Exists(Path.Combine(_folder, "installed-3")), "Install.bat of level 3 did not run");
                var kiosk = hub.State["kiosks"][0];
                Assert.Empty(kiosk["PendingUpdateLevels"].AsArray());
                Assert.Contains(3, kiosk["InstalledUpdateLevels"].AsArray().Select(l => (int)l));
                Assert.Contains("Update 3 has been installed", EventLogText);
            }
        }

        [Fact]
        public void LevelWhoseInstallScriptFailsAfterMuchOutputIsNotRecorded()
        {
            var package = Path.Combine(_folder, "update-5.zip");
            Directory.CreateDirectory(_folder);
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            using (var script = new StreamWriter(zip.CreateEntry("5/Install.bat").Open()))
            {
                // The script prints 300000 characters before it exits with code 3, so the failure
                // has to be caught after a large amount of output.
                script.Write("head -c 300000 /dev/zero | tr '\\0' x\nexit 3\n");
            }

            using (var hub = HubFixture.Start(d =>
                   {
                       // Level 5 replaces the first pending level, and its blob points to the
                       // package built above.
                       d["kiosks"][0]["PendingUpdateLevels"][0] = 5;
                       d["blobs"]["genie/updates/5.zip"] = package;
                   }, _storage.ConnectionString))
            {
                RunInstaller(hub);

                // A failed script leaves the level pending.
                Assert.Equal(5, (int)hub.State["kiosks"][0]["PendingUpdateLevels"][0]);
                Assert.Contains("exited with code 3", EventLogText);
            }
        }

        [Fact]
        public void LevelWhosePackageIsMissingIsNotRecorded()
        {
            // Level 4 has no package in storage, so the download fails, the level stays pending
            // and the log names the missing blob path.
            using (var hub = HubFixture.Start(d => d["kiosks"][0]["PendingUpdateLevels"][0] = 4, _storage.ConnectionString))
            {
                RunInstaller(hub);

                Assert.Equal(4, (int)hub.State["kiosks"][0]["PendingUpdateLevels"][0]);
                Assert.Contains("updates/4.zip", EventLogText);
            }
        }
    }
}
