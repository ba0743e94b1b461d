/*
 * Downloads, unpacks and runs pending update packages for this machine, then exits. When the form
 * is first shown it fetches an access token; with a token it starts a background worker, otherwise
 * it closes the form. The worker asks the API which update levels this host still needs. For each
 * level it downloads the zip from blob storage, extracts it under Deployments\Updates on the
 * application's drive, runs that level's Install.bat through cmd.exe and, on exit code 0, reports
 * the level back. Label text is marshalled to the UI thread throughout, and the application exits
 * once the worker finishes.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using SELDELOR.Genie.ApiClient.Clients;
using SELDELOR.Genie.SystemEventLogging;
using SELDELOR.Genie.TokenService;
using SELDELOR.Genie.UpdateInstaller.Helpers;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace SELDELOR.Genie.UpdateInstaller
{
    public partial class MainForm : Form
    {
        private const string InstallFile = "Install.bat";
        /// <summary>
        /// Relative to a drive root; the constructor joins it to the root of the application's own
        /// drive.
        /// </summary>
        private static readonly string UpdatesRoute = Path.Combine("Deployments", "Updates");
        private const string GenieContainer = "genie";
        private readonly string _apiBaseUrl;
        /// <summary>
        /// Written once in MainForm_Shown before the worker starts, then only read by the worker.
        /// </summary>
        private string _accessToken;
        private readonly string _machineName;
        private readonly string _updatesFolder;
        private readonly DownloadHelper _downloadHelper;
        private readonly ApiTokenConfig _tokenConfig;
        /// <summary>
        /// Matches the SetLabelText signature so a worker-thread call can be re-issued on the UI
        /// thread through Invoke.
        /// </summary>
        private delegate void SetLabelTextCallback(Label label, string text, bool isError = false);
        private readonly BackgroundWorker _bwInstallUpdates = new BackgroundWorker();

        public MainForm()
        {
            var connectionString = ConfigurationManager.AppSettings["StorageConnectionString"];
            _downloadHelper = new DownloadHelper(connectionString);
            // The resolved host name is the key the API uses to look up this kiosk's pending
            // update levels.
            _machineName = Dns.GetHostEntry("localhost").HostName;
            _apiBaseUrl = ConfigurationManager.AppSettings["ApiBaseUrl"];
            // For example, a base directory of C:\Apps\Installer\ gives C:\, so updates go to
            // C:\Deployments\Updates.
            var drive = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
            _updatesFolder = Path.Combine(drive, UpdatesRoute);
            _bwInstallUpdates.DoWork += InstallUpdates_DoWork;
            _bwInstallUpdates.RunWorkerCompleted += InstallUpdates_Completed;
            InitializeComponent();
            // Centres the form on the primary working area, e.g. 1920x1040 and a 404x101 form give
            // (758, 469); StartPosition is Manual, so this value is used.
            Location = new Point((Screen.PrimaryScreen.WorkingArea.Width - Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2);
            _tokenConfig = new ApiTokenConfig
            {
                ApiBaseUrl = _apiBaseUrl,
                ClientId = ConfigurationManager.AppSettings["ClientId"],
                ClientSecret = ConfigurationManager.AppSettings["ClientSecret"],
                Audience = ConfigurationManager.AppSettings["Audience"]
            };
        }

        private void InstallUpdates_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the background thread, so every label update below goes through
                // SetLabelText.
                if (!Directory.Exists(_updatesFolder))
                {
                    Directory.CreateDirectory(_updatesFolder);
                }

                SetLabelText(lblLaunchMain, "Checking for updates...");
                IKiosksClient client = new KiosksClient(_apiBaseUrl, _accessToken);
                var update = client.GetUpdateLevels(_machineName);
                // A null severity counts as 0, i.e. no error; any positive severity aborts the run
                // before anything is installed.
                if (update.ErrorSeverity.GetValueOrDefault() > 0)
                {
                    throw new ApplicationException(update.ErrorMessage);
                }
                var kioskId = update.Id;
                var levels = update.UpdateLevels;
                var hasUpdates = levels.Length > 0;
                // The running-process checks only log warnings and never stop the install.
                if (hasUpdates)
                {
                    if (Process.GetProcessesByName(@"SELDELOR.Genie.Kiosk").Any())
                    {
                        SystemEventLogger.WriteEntry("SELDELOR.Genie.Kiosk.exe is running.  Updates may not install correctly.",
                            SystemEventLogType.UpdateInstaller, EventLogEntryType.Warning);
                    }
                    if (Process.GetProcessesByName(@"SELDELOR.Genie.DisplayState").Any())
                    {
                        SystemEventLogger.WriteEntry("SELDELOR.Genie.DisplayState.exe is running.  Updates may not install correctly.",
                            SystemEventLogType.UpdateInstaller, EventLogEntryType.Warning);
                    }
                }
                var allInstalled = true;
                // A failing level is caught inside the loop, so later levels are still attempted;
                // allInstalled records that one failed.
                foreach (var updateLevel in levels)
                {
                    string zipPath = null, scriptPath = null;
                    try
                    {
                        SetLabelText(lblLaunchMain, $"Installing update {updateLevel}...");
                        SystemEventLogger.WriteEntry($"Attempting to install update {updateLevel}", SystemEventLogType.UpdateInstaller);

                        // Download the update zip file into a temp folder
                        zipPath = Path.Combine(Path.GetTempPath(), $"{updateLevel}.zip");
                        var blobName = $"updates/{updateLevel}.zip";
                        // Blocks the worker thread until the download ends; an empty or null
                        // result means success, and any other text is the error message.
                        var blobError = _downloadHelper.DownloadBlobAsync(GenieContainer, blobName, zipPath).Result;
                        if (!string.IsNullOrEmpty(blobError))
                        {
                            throw new ApplicationException(blobError);
                        }

                        // Create a sub folder in the updates folder for this update level
                        var subFolder = Path.Combine(_updatesFolder, updateLevel.ToString());
                        // Clears leftovers from an earlier run so the extracted files match this
                        // package exactly.
                        if (Directory.Exists(subFolder))
                        {
                            Directory.Delete(subFolder, true);
                        }

                        // Extract the update zip into the update level sub folder
                        ExtractZipContent(zipPath, _updatesFolder);

                        // Execute the Install.bat file within the update level sub folder
                        scriptPath = Path.Combine(subFolder, InstallFile);
                        // Comments out PAUSE commands so the hidden script cannot wait for a key
                        // press; PowerShell -replace is case-insensitive, so lowercase pause is
                        // matched too.
                        ReplaceFileText(scriptPath, "PAUSE", "REM PAUSE -- edited --");

                        var procStartInfo = new ProcessStartInfo
                        {
                            FileName = "cmd.exe",
                            Verb = "runas",
                            Arguments = "/C " + scriptPath,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        };
                        using var proc = new Process { StartInfo = procStartInfo };
                        proc.Start();
                        // The output is read to its end, so a full pipe cannot hold the script up.
                        proc.StandardOutput.ReadToEnd();
                        proc.WaitForExit();
                        // Only a zero exit code counts as success, and only then is the level
                        // reported back through PutUpdateLevel.
                        if (proc.ExitCode != 0)
                        {
                            throw new ApplicationException($"Update {updateLevel} failed: {InstallFile} exited with code {proc.ExitCode}");
                        }
                        SystemEventLogger.WriteEntry($"Update {updateLevel} has been installed", SystemEventLogType.UpdateInstaller);
                        client.PutUpdateLevel(kioskId, updateLevel);
                    }
                    catch (Exception ex)
                    {
                        SystemEventLogger.WriteEntry(ex.Message, SystemEventLogType.UpdateInstaller, EventLogEntryType.Error);
                        SetLabelText(lblLaunchMain, ex.Message, true);
                        allInstalled = false;
                    }
                    finally
                    {
                        // Delete the downloaded zip file
                        if (zipPath != null)
                        {
                            // Runs even when the download or install fails, so a partial zip is
                            // not left in the temp folder.
                            File.Delete(zipPath);
                        }

                        // Revert changes to the Install.bat file
                        if (scriptPath != null)
                        {
                            // Restores the PAUSE lines that were commented out before the script
                            // ran, whether or not the install succeeded.
                            ReplaceFileText(scriptPath, "REM PAUSE -- edited --", "PAUSE");
                        }
                    }
                }

                // A failed level keeps its error on the label.
                if (allInstalled)
                {
                    SetLabelText(lblLaunchMain, !hasUpdates ? "Already up to date" : "Updates installed successfully");
                }
            }
            catch (Exception ex)
            {
                SystemEventLogger.WriteEntry(ex.Message, SystemEventLogType.UpdateInstaller, EventLogEntryType.Error);
                SetLabelText(lblLaunchMain, ex.Message, true);
            }
            finally
            {
                // Clean up the updates folder
                if (Directory.Exists(_updatesFolder))
                {
                    // Removes every extracted level, successful or not, so each run starts from an
                    // empty folder.
                    Directory.Delete(_updatesFolder, true);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread once DoWork returns; exceptions are caught inside DoWork, so this
        /// exits on success and on failure alike.
        /// </summary>
        private static void InstallUpdates_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Exit();
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // The token is fetched on the UI thread before the worker starts, since the worker
            // needs it to build the API client.
            var tokenService = new Engine(_tokenConfig);
            var result = tokenService.GetAccessToken();
            if (!string.IsNullOrEmpty(result))
            {
                _accessToken = result;
                _bwInstallUpdates.RunWorkerAsync();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Writes each file entry of the archive under outputFolder, creating folders as needed and
        /// overwriting existing files.
        /// </summary>
        private static void ExtractZipContent(string fileZipPath, string outputFolder)
        {
            ZipFile zipFile = null;
            try
            {
                // The trailing separator keeps a sibling such as C:\Deployments\UpdatesOld from
                // passing the prefix test for C:\Deployments\Updates\.
                var baseFolder = Path.GetFullPath(outputFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fileStream = File.OpenRead(fileZipPath);
                zipFile = new ZipFile(fileStream);
                foreach (ZipEntry zipEntry in zipFile)
                {
                    // Directory entries are skipped; their folders are created from the file paths
                    // instead.
                    if (!zipEntry.IsFile) continue;
                    var entryFileName = zipEntry.Name;
                    var buffer = new byte[4096];
                    var zipStream = zipFile.GetInputStream(zipEntry);
                    var fullZipToPath = Path.GetFullPath(Path.Combine(outputFolder, entryFileName));
                    // An entry such as ../x.bat resolves to C:\Deployments\x.bat, which lacks the
                    // base prefix, so extraction stops with an IOException.
                    if (!fullZipToPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException($"Zip entry '{entryFileName}' is outside the target folder.");
                    }
                    var directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName?.Length > 0)
                        Directory.CreateDirectory(directoryName);
                    using (var streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zipFile != null)
                {
                    // The stream opened from fileZipPath is never disposed elsewhere, so Close
                    // must take it down with the archive.
                    zipFile.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zipFile.Close(); // Ensure we release resources
                }
            }
        }

        private static void ReplaceFileText(string filePath, string searchText, string replaceText)
        {
            // Doubles single quotes so the path stays one single-quoted PowerShell string, e.g.
            // C:\a'b becomes 'C:\a''b'.
            var quotedPath = "'" + filePath.Replace("'", "''") + "'";
            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = "cmd.exe",
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = "/C powershell -Command \"" +
                            " & {(Get-Content -path " + quotedPath + " -Raw) -replace '" + searchText.Replace("'", "''") +
                            "', '" + replaceText.Replace("'", "''") + "' | Set-Content -path " + quotedPath + " -Force}\""
            };
            using (var proc = Process.Start(startInfo))
            {
                // Waits so the edit is on disk before the caller runs or deletes the script; a
                // null process is skipped.
                proc?.WaitForExit();
            }
        }

        private void SetLabelText(Label label, string text, bool isError = false)
        {
            // When called from the worker thread, the call is re-issued on the UI thread and
            // Invoke blocks until it finishes.
            if (label.InvokeRequired)
            {
                var callback = new SetLabelTextCallback(SetLabelText);
                Invoke(callback, label, text, isError);
            }
            else
            {
                label.Text = text ?? string.Empty;
                // Null or empty text hides the label instead of showing a blank line.
                label.Visible = !string.IsNullOrEmpty(text);
                label.ForeColor = isError ? Color.Red : Color.Black;
            }
        }
    }
}
