/*
 * Runs the Hub API Python script on a free loopback port, seeded from the repository's hub data
 * file or from a changed copy of it. Tests read back the state file that the script writes. The
 * public constructor serves as a shared class fixture, while Start gives a private hub with
 * changed data and optional blob storage. FreePort and WaitForPort are shared with the other
 * fixtures.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace SELDELOR.Genie.Tests
{
    /// <summary>
    /// Starts the Genie Hub API stand-in (stubs/genie-api) on a free port with its own state file.
    /// </summary>
    public sealed class HubFixture : IDisposable
    {
        /// <summary>
        /// Found once, by walking up from the test binaries to the folder that holds
        /// Directory.Build.props.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();
        public const string ClientId = "genie-kiosk";
        public const string ClientSecret = "local-kiosk-secret";

        private readonly Process _process;
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "genie-hub-" + Guid.NewGuid().ToString("N"));
        public string ApiBaseUrl { get; }
        public string StateFile => Path.Combine(Folder, "state.json");
        public string UploadsFolder => Path.Combine(Folder, "uploads");

        public HubFixture() : this(null, null) { }

        public static HubFixture Start(Action<JsonNode> changeData, string storageConnectionString = null) => new HubFixture(changeData, storageConnectionString);

        private HubFixture(Action<JsonNode> changeData, string storageConnectionString)
        {
            // Set for this whole test process, and so inherited by the child processes it starts.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(RepoRoot, "stubs", "registry"));
            Directory.CreateDirectory(Folder);
            var dataFile = Path.Combine(RepoRoot, "stubs", "genie-api", "hub-data.json");
            // Changes go into a parsed copy written to this fixture's folder, so the repository's
            // data file is never altered and each hub can get different data.
            if (changeData != null)
            {
                var data = JsonNode.Parse(File.ReadAllText(dataFile));
                changeData(data);
                dataFile = Path.Combine(Folder, "data.json");
                File.WriteAllText(dataFile, data.ToJsonString());
            }

            var port = FreePort();
            ApiBaseUrl = $"http://127.0.0.1:{port}/api/";
            // Without a connection string, no --storage option is passed.
            var storage = storageConnectionString == null ? "" : $" --storage \"{storageConnectionString}\"";
            _process = Process.Start(new ProcessStartInfo("python3",
                $"\"{Path.Combine(RepoRoot, "stubs", "genie-api", "genie_hub.py")}\" {port} --data \"{dataFile}\" --state \"{StateFile}\" --uploads \"{UploadsFolder}\"{storage}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Reading one line waits until the script has printed its first output; the port check
            // then confirms that it listens.
            _process.StandardOutput.ReadLine();
            WaitForPort(port);
        }

        /// <summary>
        /// Parsed anew on each access, so every read sees the script's latest writes; keep the
        /// result in a local when reading several values from one snapshot.
        /// </summary>
        public JsonNode State => JsonNode.Parse(File.ReadAllText(StateFile));

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped at once so that the
            // caller can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitForPort(int port)
        {
            // Up to 300 attempts 100 ms apart, about half a minute, before a TimeoutException.
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    // The connection is closed at once; only the fact that it was accepted
                    // matters.
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new TimeoutException($"Nothing listens on port {port}.");
        }

        private static string FindRepoRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
            {
                // The trailing separator is trimmed first, because GetDirectoryName of a path
                // ending in a separator returns that same folder and the walk would not climb.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }

            return dir;
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit();
        }
    }
}
