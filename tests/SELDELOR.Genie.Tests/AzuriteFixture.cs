/*
 * Runs a local blob server as a child process for the life of one fixture, with its data in a
 * folder of its own. It exposes a connection string that points the Azure blob client at that
 * server, and removes both the process and the folder on dispose.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SELDELOR.Genie.Tests
{
    /// <summary>
    /// Starts Azurite's blob service (stubs/azurite, installed by npm) on a free port and a temp folder.
    /// </summary>
    public sealed class AzuriteFixture : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Unique per fixture, so each store starts empty and the recursive delete on dispose
        /// touches nothing else.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "genie-azurite-" + Guid.NewGuid().ToString("N"));

        public string ConnectionString { get; }

        public AzuriteFixture()
        {
            var port = HubFixture.FreePort();
            var azurite = Path.Combine(HubFixture.RepoRoot, "stubs", "azurite", "node_modules", ".bin", "azurite-blob");
            // Listens on loopback only. --loose and --skipApiVersionCheck let through requests
            // that Azurite would otherwise reject, and the long keep-alive keeps idle connections
            // open during a run.
            _process = Process.Start(new ProcessStartInfo(azurite,
                $"--blobHost 127.0.0.1 --blobPort {port} --location \"{_folder}\" --skipApiVersionCheck --loose --silent --disableTelemetry --blobKeepAliveTimeout 3600")
            {
                UseShellExecute = false
            });
            // Blocks until the port accepts a connection, so no test talks to a server that is
            // still starting.
            HubFixture.WaitForPort(port);
            // Built from the port chosen above, so the blob endpoint matches this instance only.
            ConnectionString = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;" +
                               "AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;" +
                               $"BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;";
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            // The process is waited for before its folder is deleted, so no file is still held
            // open.
            _process.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }
}
