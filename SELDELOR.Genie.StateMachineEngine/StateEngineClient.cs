/*
 * Connects the kiosk's inputs (key card slot, handset, buttons and media status reports from the
 * display) to an Engine that holds the display state. After each change that matters, it
 * serializes CurrentDisplayState and sends it to the display message queue. Inserting a resident
 * key looks up the resident's profile, fetches messages, users and memory albums from the API, and
 * falls back to a JSON file saved in the temp folder when the kiosk is offline. Removing the key
 * or a session timeout saves that file, logs the deactivation and returns the kiosk to ambient
 * mode. A manager key raises BootstrapEvent instead, and the host must then call
 * AutoActivateAfterBootstrapped to finish the activation. Two one-shot timers end idle sessions,
 * and voice recordings are converted to MP3 with ffmpeg on a background worker and uploaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.Json;
using System.Threading;
using System.Timers;
using SELDELOR.Genie.ApiClient.Models;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Helpers;
using SELDELOR.Genie.Shared.Models;
using NLog;
using MessageQueuing = SELDELOR.Genie.MessageQueuing;
using Timer = System.Timers.Timer;
using Unosquare.FFME;

namespace SELDELOR.Genie.StateMachineEngine
{
    public class StateEngineClient : IStateEngineClient
    {
        /// <summary>
        /// One logger is shared by every instance, so all log lines from this class carry the same
        /// logger name.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static so the static helper GetResidentStateAndLogActivation can reach it; every
        /// instance shares the value assigned by the most recently constructed client.
        /// </summary>
        private static IApiRequest _apiRequest;
        /// <summary>
        /// True unless the VoiceRecordingDeleteWavFiles setting parses as false; controls whether
        /// the raw recording is removed after conversion and upload.
        /// </summary>
        private readonly bool _deleteVoiceRecorderWavFiles;
        /// <summary>
        /// Sent to the API as the message limit for each user when a resident is activated; falls
        /// back to 5 when the setting cannot be parsed as a short.
        /// </summary>
        private readonly short _maxMessagesPerUser;
        /// <summary>
        /// Receives the JSON of the whole display state each time SendCurrentDisplayStateMessage
        /// runs.
        /// </summary>
        private readonly MessageQueuing.CustomMessageQueue _smsDisplayMessageQueue;

        /// <summary>
        /// Configured ffmpeg folder, relative to the application base directory; null when the
        /// setting is absent.
        /// </summary>
        private string _fFMpegFolder;
        /// <summary>
        /// Full path to ffmpeg.exe used by ConvertWavToMp3; it is set even when the file was not
        /// found.
        /// </summary>
        private string _fullPathToFFMpegExe;
        /// <summary>
        /// One-shot timeout for the info view; null whenever no timer is running, which is what the
        /// null checks in DestroyGenieInfoModeTimer rely on.
        /// </summary>
        private Timer _genieInfoModeTimer;
        /// <summary>
        /// One-shot timer that ends an idle resident session; null when no session is being timed,
        /// such as while a manager impersonates a resident.
        /// </summary>
        private Timer _residentInactivityTimer;
        /// <summary>
        /// Cached minutes for the info view timeout; 0 means the setting has not been read yet.
        /// </summary>
        private int _genieInfoTimeoutMinutes;
        /// <summary>
        /// Cached minutes for the resident idle timeout; 0 means the setting has not been read yet.
        /// </summary>
        private int _residentSessionIdleMinutes;

        /// <summary>
        /// Sets up the queue, subscribes the bootstrap handler, preloads ffmpeg, reads the settings
        /// and creates the Engine. ActivationEventHandler is passed to the Engine so that manager
        /// impersonation can simulate a resident key insert through KeyInserted.
        /// </summary>
        public StateEngineClient(IApiRequest apiRequest, KioskState kioskState, EventHandler bootstrapEventHandler)
        {
            Logger.Trace("StateEngineClient ctor. Start.");

            _apiRequest = apiRequest;

            _smsDisplayMessageQueue = new MessageQueuing.CustomMessageQueue(new MessageQueuing.CustomMessageQueueArgs
            {
                QueueName = MessageQueuing.MessageQueueType.GenieDisplayState
            });

            // Without a handler, BootstrapEvent has no subscriber and ReBootstrapTheKiosk raises
            // nothing, so a manager key leaves the kiosk unactivated.
            if (bootstrapEventHandler != null)
            {
                BootstrapEvent += bootstrapEventHandler;
            }

            SetupFFMPEG();
            // TryParse sets the out field to false when it fails, so the explicit fallback is
            // needed. A missing or unreadable setting gives true, and only a parsable "false"
            // keeps the wav files.
            if (!bool.TryParse(ConfigurationManager.AppSettings["VoiceRecordingDeleteWavFiles"],
                out _deleteVoiceRecorderWavFiles))
            {
                _deleteVoiceRecorderWavFiles = true;
            }

            if (!_deleteVoiceRecorderWavFiles)
            {
                Logger.Warn("Not deleting temporary voice recorder files (.wav)");
            }

            // This is the state engine
            Engine = new Engine(kioskState, _apiRequest, ActivationEventHandler);

            // The parse fails for text and for numbers outside the short range. For example,
            // "40000" gives the default 5 and a warning.
            if (!short.TryParse(ConfigurationManager.AppSettings["MaxMessagesPerUser"], out _maxMessagesPerUser))
            {
                _maxMessagesPerUser = 5;
                Logger.Warn($"Could not parse MaxMessagesPerUser from App.Config, value set at {_maxMessagesPerUser}.");
            }
            else
            {
                Logger.Info($"Max messages displayed per user is set at {_maxMessagesPerUser}.");
            }

            Logger.Trace("StateEngineClient ctor. End.");
        }

        /// <summary>
        /// Holds all display state; CurrentDisplayState reads straight through to
        /// Engine.CurrentState.
        /// </summary>
        private Engine Engine { get; }

        /// <summary>
        /// Always replaces any running info timer, so at most one exists. Minutes become
        /// milliseconds; the default 5 gives 300000 ms. System.Timers.Timer raises Elapsed on a
        /// thread pool thread, so the handler runs off the caller's thread.
        /// </summary>
        private void StartGenieInfoModeTimer()
        {
            Logger.Info($"New information view timer.\nThe timer elapses in {GenieInfoTimeoutMinutes} minutes.");
            DestroyGenieInfoModeTimer();
            _genieInfoModeTimer = new Timer()
            {
                Interval = 60000 * GenieInfoTimeoutMinutes, // From minutes to milliseconds
                AutoReset = false // One and done timer. If it elapses it means the user backed off.
            };

            _genieInfoModeTimer.Elapsed += OnGenieInfoModeTimerElapsed;
            _genieInfoModeTimer.Start();
        }

        /// <summary>
        /// The timer is destroyed first so it cannot be reused. The mode is checked again because
        /// the user may have left the info view since the timer started, and in that case nothing
        /// is sent.
        /// </summary>
        private void OnGenieInfoModeTimerElapsed(object source, ElapsedEventArgs e)
        {
            DestroyGenieInfoModeTimer();
            // While in 'Genie Info' view, if an inactivity timer expires then we should go back to the Ambient State
            if (CurrentDisplayState.Kiosk.Mode != KioskModeType.GenieInfoDisplay) return;
            ChangeStateToAmbientMode();
            SendCurrentDisplayStateMessage();
        }

        /// <summary>
        /// Safe to call repeatedly: a null field means there is nothing to stop, and the field is
        /// cleared after Close so later calls return early.
        /// </summary>
        private void DestroyGenieInfoModeTimer()
        {
            if (_genieInfoModeTimer == null) return;
            _genieInfoModeTimer.Stop();
            _genieInfoModeTimer.Close();
            _genieInfoModeTimer = null;
        }

        /// <summary>
        /// Number of minutes after the last user interaction the kiosk will be returned to the ambient state.
        /// Default if invalid or not retrieved is 5 minutes.
        /// </summary>
        /// <returns>(int Minutes)</returns>
        private int GenieInfoTimeoutMinutes
        {
            get
            {
                // Zero means "not read yet", so the setting is read once. A configured 0 or less
                // or a failed parse falls back to 5.
                if (_genieInfoTimeoutMinutes == 0)
                {
                    if (!int.TryParse(ConfigurationManager.AppSettings["GenieInfoTimeoutMinutes"],
                        out _genieInfoTimeoutMinutes) || _genieInfoTimeoutMinutes <= 0)
                    {
                        _genieInfoTimeoutMinutes = 5; // Default if not set.
                    }
                }

                return _genieInfoTimeoutMinutes;
            }

        }

        /// <summary>
        /// Number of minutes after the last user interaction before the resident session automatically times out.
        /// Default if invalid or not retrieved is 5 minutes.
        /// </summary>
        /// <returns>(int Minutes)</returns>
        private int ResidentSessionIdleMinutes
        {
            get
            {
                // As with GenieInfoTimeoutMinutes, a stored value of 0 triggers a re-read, and an
                // unparsable setting or one of 0 or less gives 5.
                if (_residentSessionIdleMinutes == 0 && (!int.TryParse(ConfigurationManager.AppSettings["ResidentSessionIdleMinutes"], out _residentSessionIdleMinutes) || _residentSessionIdleMinutes <= 0))
                {   
                        _residentSessionIdleMinutes = 5; // Default if not set.
                }

                return _residentSessionIdleMinutes;
            }
        }

        #region Timers

        /// <summary>
        /// Builds the session timer with ResidentSessionIdleMinutes converted to milliseconds (5
        /// minutes gives 300000). It is started through RestartResidentInactivityTimer so the
        /// impersonation rule is applied in one place.
        /// </summary>
        private void StartResidentInactivityTimer()
        {
            Logger.Trace("StartResidentInactivityTimer()");
            Logger.Debug($"Resident session timer started. Timer elapses in {ResidentSessionIdleMinutes} minutes.");
            _residentInactivityTimer = new Timer
            {
                Interval = 60000 * ResidentSessionIdleMinutes, // From minutes to milliseconds
                AutoReset = false // One and done timer. If it elapses it means the user backed off.
            };

            _residentInactivityTimer.Elapsed += OnResidentSessionInactivityTimerElapsed;
            // When a manager is impersonating, this call destroys the timer that was just built
            // instead of starting it.
            RestartResidentInactivityTimer();
        }

        /// <summary>
        /// Runs on a timer thread when the resident has been idle for the full interval. The
        /// resident details are read before the engine action because the deactivation that follows
        /// clears the session.
        /// </summary>
        private void OnResidentSessionInactivityTimerElapsed(object source, ElapsedEventArgs e)
        {
            Logger.Trace("OnResidentSessionInactivityTimerElapsed()");
            _residentInactivityTimer.Stop();
            var resId = CurrentDisplayState?.Resident?.Id;
            var resKey = CurrentDisplayState?.Resident?.KeyCardId;
            var resName = CurrentDisplayState?.Resident?.Name;
            Logger.Warn($"Resident Session Timed Out. No activity for {ResidentSessionIdleMinutes} minutes. Id={resId}   Name={resName}   Key={resKey}.");
            // The engine is told about the timeout before DeactivateCurrentlyActivatedKey runs,
            // which reads Kiosk.ResidentSessionTimedOut to label the deactivation and skip the
            // goodbye pause.
            Engine.ProcessInternalEngineAction(InternalEngineActionType.ResidentSessionTimedOut, null);
            // The state is sent only when a resident is still present after the engine has
            // processed the timeout.
            if (CurrentDisplayState?.Resident != null)
            {
                SendCurrentDisplayStateMessage();
            }
            DeactivateCurrentlyActivatedKey();
        }

        /// <summary>
        /// Stop then Start restarts the full interval, so each user action pushes the timeout back.
        /// A null timer means no session is being timed and nothing happens. Impersonation destroys
        /// the timer, so manager sessions never time out.
        /// </summary>
        private void RestartResidentInactivityTimer()
        {
            if (_residentInactivityTimer == null) return;
            if (CurrentDisplayState.Kiosk.IsImpersonating)
            {
                DestroyResidentInactivityTimer();
                return;
            };
            _residentInactivityTimer.Stop();
            _residentInactivityTimer.Start();
        }

        /// <summary>
        /// Idempotent: after the first call the field is null and later calls only log.
        /// </summary>
        private void DestroyResidentInactivityTimer()
        {
            Logger.Trace("DestroyResidentInactivityTimer()");
            if (_residentInactivityTimer == null) return;
            _residentInactivityTimer.Stop();
            _residentInactivityTimer.Close();
            _residentInactivityTimer = null;
        }
        #endregion Timers

        #region Audio

        /// <summary>
        /// Runs ffmpeg with -vn (no video), a 44100 Hz sample rate, two channels and a 192k audio
        /// bitrate. Both paths are quoted so paths with spaces survive as single arguments.
        /// </summary>
        private void ConvertWavToMp3(string wavFileName, string outputFile)
        {
            var arguments = "-i \"" + wavFileName + "\" -vn -ar 44100 -ac 2 -b:a 192k \"" + outputFile + "\"";
            // FileInfo.Length throws when the wav is missing, so with debug logging on, a missing
            // file fails here before ffmpeg starts.
            if (Logger.IsDebugEnabled)
            {
                var size = new FileInfo(wavFileName).Length;
                Logger.Debug($"Converting Wav To Mp3()\nWAV file: {wavFileName}\nSize (in bytes): {size}");
            }

            using (var process = new Process())
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                // A null path becomes an empty FileName, and Process.Start then throws;
                // Worker_DoWork's general catch logs that.
                process.StartInfo.FileName = _fullPathToFFMpegExe ?? "";
                process.StartInfo.Arguments = arguments;
                process.Start();
                // Any text on standard output is treated as a conversion failure. The exception
                // skips the wav deletion below, so the recording stays on disk.
                process.WaitForExit();
                var stdOut = process.StandardOutput.ReadToEnd();
                if (!string.IsNullOrEmpty(stdOut))
                {
                    Logger.Error($"Error in ConvertWavToMp3()\nWAV: {wavFileName}\nMP3: {outputFile}\nResident Id {CurrentDisplayState.Resident.Id} ({CurrentDisplayState.Resident.Name})\nVerify the system microphone works.");
                    throw new ApplicationException("FFMpeg reported an error while converting WAV to MP3:\n" + stdOut);
                }
            }

            // The wav is removed only after ffmpeg finished without output, so a failed conversion
            // never loses the recording.
            if (_deleteVoiceRecorderWavFiles)
            {
                File.Delete(wavFileName);
                Logger.Debug("Successuflly converted and deleted the raw wav file.");
            }
            else
            {
                Logger.Debug("Successuflly converted and DID NOT DELETE the raw wav file.");
            }

        }
        /// <summary>
        /// This runs on a BackgroundWorker thread and reads CurrentDisplayState while the UI thread
        /// may change it. The resident is the one current when the work starts.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the wav path that ProcessMediaStatusChange passed to RunWorkerAsync.
            var wavFilePath = e.Argument.ToString();
            // The resident is captured once. The upload is then attributed to this resident even
            // if the session ends while the work runs, but the kiosk name and machine name are
            // still read from the live state later.
            var resident = CurrentDisplayState.Resident;
            if (resident == null)
            {
                Logger.Error("Resident is not defined.\nDo not know who is sending the file:" + wavFilePath + "\nIt will be orphaned and never get deleted.");
                return;
            }

            try
            {
                // Convert Wav to Mp3
                var mp3FileName = Path.ChangeExtension(wavFilePath, "mp3");
                // The mp3 sits beside the wav with only the extension changed; for example,
                // rec1.wav becomes rec1.mp3 in the same folder.
                ConvertWavToMp3(wavFilePath, mp3FileName);
                // ffmpeg can exit without writing anything to standard output and still produce no
                // file, so the output is checked before uploading.
                if (!File.Exists(mp3FileName))
                {
                    Logger.Error($"The MP3 file for a residents voice recording was not generated.\nMP3: {mp3FileName}\nResident Id {resident.Id} ({resident.Name})");
                    return;
                }

                // Finds the recipient only to show their nickname; when no user matches, the
                // nickname part of the description is empty. SendMessageToUser must be set, or the
                // resulting exception is logged by the general catch.
                var user = resident.Users.FirstOrDefault(us => us.Id == resident.SendMessageToUser.UserId);

                // The description reads kiosk name, resident's DearName and recipient nickname
                // separated by ">", followed by the local time in the form "month day, year
                // hour:minute AM/PM" in parentheses.
                var vmParams = new VoiceMessageParams
                {
                    ResidentId = resident.Id,
                    UserId = resident.SendMessageToUser.UserId,
                    MessageTypeId = 2, // voice
                    Subject = "ResidentVM",
                    Description =
                        $"{CurrentDisplayState.Kiosk.Name}>{resident.DearName}>{user?.NickName} ({DateTime.Now:MMM d, yyyy h:mm tt})",
                    DeviceInfo = CurrentDisplayState.Kiosk.MachineName,

                    FilePath = mp3FileName,
                    VoiceFilename = Path.GetFileName(mp3FileName)
                };

                // When the resident was viewing a message, the recording joins that message's
                // thread. A null or zero selection leaves MessageThreadId unset and starts a new
                // conversation.
                if (resident.MessageViewer?.SelectedMessageId > 0)
                {
                    var selMsg = resident.Messages.FirstOrDefault(m => m.Id == resident.MessageViewer?.SelectedMessageId);
                    if (selMsg != null)
                    {
                        vmParams.MessageThreadId = selMsg.MessageThreadId;
                    }

                }

                // A connection failure here lands in the catch below, and the kiosk is flagged
                // offline.
                _apiRequest.UploadVoiceMessageFile(vmParams);

                // When the flag is set, ConvertWavToMp3 has already deleted the wav; File.Delete
                // does not throw for a missing file, so this call then does nothing.
                if (_deleteVoiceRecorderWavFiles)
                {
                    Logger.Debug($"Deleting the voice recording wav file for Resident Id {resident.Id}\nfile:{wavFilePath}");
                    File.Delete(wavFilePath);
                }
            }
            catch (GenieInternetConnectionException ex)
            {
                // The upload is not retried here, and the mp3 stays where it was written.
                Logger.Error($"Kiosk is offline. The last voice recording file could not be uploaded.\nResident Id {resident.Id} ({resident.Name})");
                UpdateOfflineFlag(true, ex.BaseExceptionMessage);
            }
            catch (Exception ex)
            {
                // Any other failure, including the ffmpeg exception, is only logged; the
                // background worker never reports it back to the caller.
                Logger.Error(ex, $"The MP3 file of voice recording was not generated.\nResident Id {resident.Id} ({resident.Name})");
            }
        }

        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion Audio

        #region Private methods
        /// <summary>
        /// Sends the engine action only on a real change, so repeated calls with the same value log
        /// nothing and leave the engine alone.
        /// </summary>
        private void UpdateOfflineFlag(bool isOffLine, string logMsg = null)
        {
            if (CurrentDisplayState.Kiosk.IsOffline != isOffLine)
            {
                Logger.Warn($"Setting kiosk off-line status to:{isOffLine}\n{logMsg}");
                Engine.ProcessInternalEngineAction(InternalEngineActionType.SetOfflineIndicator, isOffLine);
            }

        }

        /// <summary>
        /// SmartKey provides key values (0-65536), but since there are unused ranges the method is there to make the code earlier on a bit easier to read.
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        private static bool IsValidKeyValue(int keyValue)
        {
            // Accepts 0 through 65533. For example, 65534, 65535 and any negative value are
            // rejected, and KeyInserted shows the unrecognized-key message for them.
            return keyValue >= 0 && keyValue < 65534;
        }

        /// <summary>
        /// Handler for the resident activation internal state engine event.
        /// Causes the kiosk to activate as if the resident had inserted a key.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActivationEventHandler(object sender, EventArgs e)
        {
            Logger.Trace("ActivationEventHandler()");
            // The engine raises this with ResidentActivationEventArgs; any other EventArgs type
            // makes the cast throw. The insert goes through the ordinary resident path, including
            // the mode check in KeyInserted.
            var activationArgs = (ResidentActivationEventArgs)e;
            Logger.Info($"Manager is about to impersonate the resident with key: {activationArgs.KeyCardId}. Simulate insert resident key {activationArgs.KeyCardId}.");

            KeyInserted(activationArgs.KeyCardId, false); // false=Not a manager key, this is a resident's key
        }

        #region Resident State Caching

        private static string ResidentStateFileName(int keyCardId)
        {
            // One file per key in the user's temp folder; for key 1234 the name is
            // GenieResidentState1234.json, and each save overwrites it.
            return Path.Combine(Path.GetTempPath(), $"GenieResidentState{keyCardId}.json");
        }

        /// <summary>
        /// Returns null when the file is missing, cannot be read or parsed (the exception is
        /// logged), or deserializes to null, so the caller only has to check for null.
        /// </summary>
        private static ResidentState ReadSavedResidentState(int keyCardId)
        {
            Logger.Trace($"ReadSavedResidentState(keyCardId={keyCardId})");
            var filePath = ResidentStateFileName(keyCardId);

            if (!File.Exists(filePath))
            {
                Logger.Debug("Resident state file was not found. File: " + filePath);
                return null;
            }

            ResidentState rs = null;
            try
            {
                var stateFile = File.ReadAllText(filePath);
                // Property names must match exactly, which fits the names SaveResidentState writes
                // with the default serializer settings.
                rs = JsonSerializer.Deserialize<ResidentState>(stateFile,  new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = false,
                    IncludeFields = true
                } );
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            if (rs == null)
            {
                Logger.Error($"Failed to deserialize resident state from file: " + filePath);
                return null;
            }
            Logger.Info($"Saved state file for resident key {keyCardId} was found and successfully read. Resident Id:{rs.Id}, File: {filePath}");

            return rs;
        }

        /// <summary>
        /// Does nothing when no resident is active. Write failures are logged and swallowed so
        /// deactivation continues. It runs before StopResidentActivation, while
        /// CurrentDisplayState.Resident is still set.
        /// </summary>
        private void SaveResidentState()
        {
            if (CurrentDisplayState.Resident == null)
            {
                return;
            }
            Logger.Trace("SaveResidentState()");

            var filePath = ResidentStateFileName(CurrentDisplayState.Resident.KeyCardId);
            try
            {
                var jsonStateFile = JsonSerializer.Serialize(CurrentDisplayState.Resident);
                File.WriteAllText(filePath, jsonStateFile);
                Logger.Debug(
                    $"Successfully saved resident state for key {CurrentDisplayState.Resident.KeyCardId} to file: {filePath}");
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed to write state file for resident key {CurrentDisplayState.Resident.KeyCardId}.(file:{filePath})");
            }
        }

        #endregion Resident State Caching

        #region FFMPEG
        /// <summary>
        /// Resolves ffmpeg relative to the application base directory, then points the FFME library
        /// at that folder and starts loading the binaries without waiting. This lets the
        /// constructor continue at once.
        /// </summary>
        private void SetupFFMPEG()
        {
            // Pre-load the FFMpeg binaries so playback starts instantly when they are needed later.
            _fFMpegFolder = ConfigurationManager.AppSettings["ffmpegFolder"];
            // A missing ffmpegFolder setting leaves folderPath as the base directory.
            var folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _fFMpegFolder ?? string.Empty);
            // The exe path is kept even when the file is missing, so ConvertWavToMp3 still uses it
            // later.
            _fullPathToFFMpegExe = Path.Combine(folderPath, "ffmpeg.exe");

            // When the executable is missing, the FFME preload is skipped and only an error is
            // logged; the constructor carries on.
            if (!File.Exists(_fullPathToFFMpegExe))
            {
                Logger.Error("FFMPeg executable (" + _fullPathToFFMpegExe + ") was not found");
                return;
            }
            try
            {
                Library.FFmpegDirectory = folderPath;
                Library.LoadFFmpegAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to pre-load the FFMPeg binaries from: " + _fFMpegFolder);
            }
        }

        #endregion FFMPEG
        #endregion Private methods

        #region Implementation of IStateEngineClient

        #region Properties
        /// <summary>
        /// Each read returns the engine's current state, so values read before and after an engine
        /// action can differ.
        /// </summary>
        public IGenieDisplayState CurrentDisplayState => Engine.CurrentState;
        /// <summary>
        /// Raised only by ReBootstrapTheKiosk. The subscriber is expected to call
        /// AutoActivateAfterBootstrapped with the same BootstrapEventArgs to finish the activation.
        /// </summary>
        public event EventHandler BootstrapEvent;

        /// <summary>
        /// Chooses the key to activate after the restart. A null key gives -1, meaning no
        /// activation, and a manager request with no key gives 0. For example, (reason, 1234,
        /// false) gives key 1234, (reason, null, true) gives 0, and (reason, null, false) gives -1.
        /// </summary>
        private void ReBootstrapTheKiosk(string reason, int? keyCardId, bool isManagerActivation) 
        {
            Logger.Trace("ReBootstrapTheKiosk()");

            var key = -1;
            if (keyCardId != null)
            {
                key = keyCardId.Value;
            }

            if (key == -1 && isManagerActivation)
            {
                // Activate the managers view
                key = 0;
            }

            // Key==-1 will bootstrap without activating any key card.
            var bootstrapArgs = new BootstrapEventArgs
            {
                ActivateKeyCardId = key,
                KioskManagerActivation = isManagerActivation
            };

            Logger.Info($"Invoke the BootstrapEvent: reason={reason}  key={bootstrapArgs.ActivateKeyCardId}  manager={bootstrapArgs.KioskManagerActivation})");

            // With no subscriber, nothing happens and the kiosk stays in its current state.
            BootstrapEvent?.Invoke(this, bootstrapArgs);
        }
        #endregion

        /// <summary>
        /// This method exists to change the state from the external client application 
        /// (<see cref="SELDELOR.Genie.App"/>).
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="stateData"></param>
        /// <returns></returns>
        private bool ChangeState(UserActionType actionType, object stateData = null)
        {
            // Timers are reset after the engine processes the action, so the mode checked is the
            // one the action leads to (entering the info view starts its timeout).
            var result = Engine.ProcessUserAction(actionType, stateData);
            ResetTimers();
            // True means the engine reports a change; callers use it to decide whether to send the
            // display state.
            return result;
        }

        /// <summary>
        /// Only the resident timer is destroyed here; an info view timer, if any, checks the mode
        /// itself when it elapses and does nothing outside the info view.
        /// </summary>
        public void ChangeStateToAmbientMode()
        {
            Logger.Trace("ChangeStateToAmbientMode()");
            DestroyResidentInactivityTimer();
            Engine.ResetToAmbientMode();
        }

        /// <summary>
        /// Completes an activation started by ReBootstrapTheKiosk. The manager flag chooses the
        /// manager view; otherwise the key is activated as a resident key. Key -1 is looked up like
        /// any other key, and without a matching profile the unrecognized-key message is shown. All
        /// exceptions are logged and none reach the host.
        /// </summary>
        public void AutoActivateAfterBootstrapped(BootstrapEventArgs bootstrapEventArgs)
        {
            // This method should ONLY be called in response to the BootstrapEvent being invoked by this state engine. (see ClientApp.Bootstrapper.cs)
            Logger.Trace("AutoActivateAfterBootstrapped()");
            
            try
            {
                // The null check sits inside the try, so a null argument is logged rather than
                // thrown to the caller.
                if (bootstrapEventArgs == null)
                {
                    throw new ArgumentNullException(nameof(bootstrapEventArgs));
                }

                var args = $"Key={bootstrapEventArgs.ActivateKeyCardId}  Manager={bootstrapEventArgs.KioskManagerActivation}";
                Logger.Info($"Auto Activating After Bootstrap. {args}");

                // If the ReBootstrapTheKiosk was invoked from KeyInserted we need to complete the activation
                // protocol.

                if (bootstrapEventArgs.KioskManagerActivation)
                {
                    ActivateKioskManagersView();
                }
                else
                {
                    ActivateResidentKeyCard(bootstrapEventArgs.ActivateKeyCardId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception in AutoActivateAfterBootstrapped()");
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Updates the engine's handset status first and then, outside startup, turns the change
        /// into a user action. The display state is sent only when that action changes it.
        /// </summary>
        public void ProcessHandsetStateChange(HandsetStatusType handsetStatusType)
        {
            Logger.Trace($"ProcessHandsetStateChange(HandsetStatusType={handsetStatusType})");
            // Captured before SetEngineHandsetState, because the startup check needs the status as
            // it was before this report.
            var prevStatus = CurrentDisplayState.HandsetStatus;
            SetEngineHandsetState(handsetStatusType);
            // Changes the engine's state from Offhook, Onhook, or Toggle

            if (prevStatus == HandsetStatusType.WaitingForReport)
            {
                // It's during startup so we shouldn't send the state back to the display yet.
                return;
            }

            // Only Offhook asks for help. Onhook and any other status cancel the current action or
            // end the resident view; for example, hanging up gives
            // CancelUserActionOrDoneUsingResident.
            var userEvent = handsetStatusType == HandsetStatusType.Offhook
                ? UserActionType.UserNeedsHelp
                : UserActionType.CancelUserActionOrDoneUsingResident;

            if (ChangeState(userEvent))
            {
                SendCurrentDisplayStateMessage("ProcessHandsetStateChange()");
            }
        }

        /// <summary>
        /// Forwards the status to the engine without resetting timers or sending state; callers
        /// decide whether to send.
        /// </summary>
        public void SetEngineHandsetState(HandsetStatusType handsetStatusType)
        {
            Logger.Trace($"SetEngineHandsetState(HandsetStatusType={handsetStatusType})");
            Engine.ProcessInternalEngineAction(InternalEngineActionType.SetHandsetStatus, handsetStatusType);
        }

        /// <summary>
        /// Used by KeyInserted and KeyRemoved before any other check, so the slot status is updated
        /// even when the key is then ignored.
        /// </summary>
        public void SetEngineKeySlotState(KeySlotStatusType keySlotStatusType)
        {
            Logger.Trace($"SetEngineKeySlotState(KeySlotStatusType={keySlotStatusType})");
            Engine.ProcessInternalEngineAction(InternalEngineActionType.SetKeyStatus, keySlotStatusType);
        }

        /// <summary>
        /// Maps the physical button id to a configured action through Kiosk.ButtonActions, then
        /// turns the action into an engine user action. For example, if button 3 is configured as
        /// PhoneBook, pressing it runs ChangeState(PhoneBookAction), and the state is sent when
        /// that returns true.
        /// </summary>
        public void ProcessButtonAction(int buttonId, bool buttonState)
        {
            Logger.Trace($"ProcessButtonAction: buttonId={buttonId}, button state={buttonState}");
            // The remote kiosk client is returning the current button state.

            try
            {
                // Central config requires buttons to be identified only by their action and should have no knowledge of
                // how the remote client might allow the user to invoke the action.  Logically this seems right, but
                // it does require some mapping if the remote client application presents buttons to the user with text
                // and images.

                var buttonActionState = Engine.CurrentState.Kiosk.ButtonActions
                    .FirstOrDefault(x => x.ButtonId == buttonId);

                if (buttonActionState == null)
                {
                    Logger.Warn($"No action found for button {buttonId} found in the kiosk's configuration. Ignoring this button press.");
                    return;
                }

                var buttonActionId = buttonActionState.ButtonActionId;

                // Recorded on the state directly, before the switch, so every configured button
                // sets it, including YesReplayMediaItem, which does nothing else.
                Engine.CurrentState.LastButtonPressedId = buttonActionId;

                var sendToDisplay = false;

                switch (buttonActionId)
                {
                    // Ending impersonation is accepted only from the ambient or info view; in any
                    // other mode the press changes nothing and no state is sent.
                    case (int)ButtonActionType.DoneResidentInImpersonationMode:
                        if (CurrentDisplayState.Kiosk.Mode == KioskModeType.Ambient || CurrentDisplayState.Kiosk.Mode == KioskModeType.GenieInfoDisplay)
                        {
                            sendToDisplay = ChangeState(UserActionType.DeactivateResidentImpersonationMode);
                        }

                        break;

                    case (int)ButtonActionType.NextMediaItem:
                        sendToDisplay = ChangeState(UserActionType.SlideShowNextItem);
                        break;
                    case (int)ButtonActionType.NextPageOfMediaItems:
                        sendToDisplay = ChangeState(UserActionType.ViewNextPageOfMemoryAlbums);
                        break;
                    case (int)ButtonActionType.PreviousPageOfMediaItems:
                        sendToDisplay = ChangeState(UserActionType.ViewPreviousPageOfMemoryAlbums);
                        break;
                    case (int)ButtonActionType.RecordVoiceMessage:
                        sendToDisplay = ChangeState(UserActionType.RecordVoiceStart);
                        break;
                    case (int)ButtonActionType.PhoneBook:
                        sendToDisplay = ChangeState(UserActionType.PhoneBookAction);
                        break;
                    case (int)ButtonActionType.MemoryAlbums:
                        sendToDisplay = ChangeState(UserActionType.MemoryAlbumAction);
                        break;
                    case (int)ButtonActionType.GenieInfo:
                        sendToDisplay = ChangeState(UserActionType.ManualButtonPressed);
                        break;
                    case (int)ButtonActionType.Go:
                        sendToDisplay = ChangeState(UserActionType.ListenButtonPressed);
                        break;
                    // KillDisplay always returns true, so the state after the shutdown action is
                    // sent to the display.
                    case (int)ButtonActionType.KillDisplay:
                        sendToDisplay = KillDisplay();
                        break;
                    // No engine action and no timer reset; the press is only recorded in
                    // LastButtonPressedId.
                    case (int)ButtonActionType.YesReplayMediaItem:
                        break;
                    // Unknown action ids still go through ChangeState(None), which also resets the
                    // timers.
                    default:
                        Logger.Warn($"Unhandled action for button Id {buttonId}. Defaulting to UserActionType.None");
                        sendToDisplay = ChangeState(UserActionType.None);
                        break;
                }

                if (sendToDisplay)
                {
                    Logger.Debug("Display state has changed. Send the new display state to the display.");
                    SendCurrentDisplayStateMessage("ProcessButtonAction()");
                }
            }
            catch (GenieInternetConnectionException ex)
            {
                // Connection failures raised by engine actions mark the kiosk offline instead of
                // reaching the caller.
                Logger.Error("ProcessButtonAction(): Kiosk went off line.");
                UpdateOfflineFlag(true, ex.BaseExceptionMessage);
            }
            catch (Exception ex)
            {
                Logger.Error("ProcessButtonAction() threw an unexpected exception.");
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Applies a status report from the display to the engine. Some statuses send the display
        /// state back and others only update the engine. Unknown statuses throw to the caller,
        /// because nothing here catches them.
        /// </summary>
        public void ProcessMediaStatusChange(DisplayMediaStatusMessage displayMediaStatusMessage)
        {
            var itemStatus = displayMediaStatusMessage.Status;
            switch (itemStatus)
            {
                case MediaStatusType.SlideShowNextItem:
                    // The result of ChangeState is ignored, so the state is sent even when the
                    // engine reports no change.
                    ChangeState(UserActionType.SlideShowNextItem);
                    SendCurrentDisplayStateMessage("ProcessMediaStatusChange: SlideShowNextItem");
                    break;
                case MediaStatusType.ResidentMessageSent:
                    // A report without data has no wav path to upload, so it is ignored and the
                    // recording state is not reset.
                    if (displayMediaStatusMessage.MediaStatusData == null)
                    {
                        break;
                    }
                    var fileName = displayMediaStatusMessage.MediaStatusData.ToString();
                    Logger.Debug("Voice recording wav file:" + fileName);

                    // Conversion and upload run on a background thread. The engine reset and the
                    // display update below happen immediately without waiting for the upload to
                    // finish.
                    var worker = new BackgroundWorker();
                    worker.DoWork += Worker_DoWork;
                    worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                    worker.RunWorkerAsync(fileName);

                    Engine.ProcessInternalEngineAction(InternalEngineActionType.VoiceRecordingReset);
                    SendCurrentDisplayStateMessage("ProcessMediaStatusChange: ResidentMessageSent");
                    break;
                case MediaStatusType.VideoStarted:
                    Engine.ProcessInternalEngineAction(InternalEngineActionType.SetMediaPlayState, displayMediaStatusMessage);
                    SendCurrentDisplayStateMessage("ProcessMediaStatusChange: SetMediaPlayState");
                    break;
                // The end of a video sets what the display shows next (a replay prompt, the next
                // item), so the state is sent; a pause and elapsed-time updates send nothing.
                case MediaStatusType.VideoEnded:
                    Engine.ProcessInternalEngineAction(InternalEngineActionType.SetMediaPlayState, displayMediaStatusMessage);
                    SendCurrentDisplayStateMessage("ProcessMediaStatusChange: VideoEnded");
                    break;
                // Pauses and elapsed-time updates change only the engine's media state; nothing is
                // sent, which avoids a display update on every progress report.
                case MediaStatusType.Paused:
                    Engine.ProcessInternalEngineAction(InternalEngineActionType.SetMediaPlayState, displayMediaStatusMessage);
                    break;
                case MediaStatusType.VideoElapsed:
                    Engine.ProcessInternalEngineAction(InternalEngineActionType.SetMediaPlayState, displayMediaStatusMessage);
                    break;
                case MediaStatusType.None:
                    break;
                default:
                    // Covers any status value without a case above; the exception propagates to
                    // the caller.
                    throw new ArgumentOutOfRangeException(nameof(displayMediaStatusMessage.Status), displayMediaStatusMessage.Status, null);
            }
        }

        /// <summary>
        /// Serializes the full current state on every call; msg is used only to build the trace
        /// line and is never sent.
        /// </summary>
        private void SendCurrentDisplayStateMessage(string msg = null)
        {
            if (Logger.IsTraceEnabled)
            {
                var m = msg;
                if (!string.IsNullOrEmpty(m))
                {
                    m = "\nMsg=" + m + "\n";
                }
                Logger.Trace($"SendCurrentDisplayStateMessage(): Mode={CurrentDisplayState.Kiosk.Mode} State={CurrentDisplayState.State}{m}");
            }
            _smsDisplayMessageQueue.Send(JsonSerializer.Serialize(CurrentDisplayState));
        }

        /// <summary>
        /// Always returns true so ProcessButtonAction sends the state after the shutdown action.
        /// </summary>
        private bool KillDisplay()
        {
            Engine.ProcessInternalEngineAction(InternalEngineActionType.ShutdownSoftware, null);
            return true;
        }

        /// <summary>
        /// The slot is marked Inserted first. A manager key restarts the kiosk and finishes later
        /// in AutoActivateAfterBootstrapped. Resident keys are accepted only in ambient or
        /// administration mode, and out-of-range values show the unrecognized-key message. After
        /// activation, a key that was pulled out meanwhile is deactivated here.
        /// </summary>
        public void KeyInserted(int keyId, bool isManagerKey = false)
        {
            Logger.Trace("KeyInserted()");

            if (Logger.IsInfoEnabled)
            {
                // For example, key 1234 inserted as a manager key logs "<KeyInserted>:1234-M".
                var keyMsg = $"\n<KeyInserted>:{keyId}";
                if (isManagerKey) { keyMsg += "-M"; }
                Logger.Info(keyMsg);
            }

            SetEngineKeySlotState(KeySlotStatusType.Inserted);

            if (isManagerKey)
            {
                Logger.Debug("Manager Key Inserted: ReBootstrapping the kiosk...");
                // Key 0 together with the manager flag makes AutoActivateAfterBootstrapped open
                // the manager view rather than look up a resident.
                ReBootstrapTheKiosk("Kiosk manager key detected", 0, true);
                return;
            }


            // A key inserted during another mode, for example while a resident session is already
            // active, is ignored without any display update.
            if (CurrentDisplayState.Kiosk.Mode != KioskModeType.Ambient && CurrentDisplayState.Kiosk.Mode != KioskModeType.Administration)
            {
                Logger.Warn($"Key {keyId} inserted. Not in ambient mode, ignoring this key. Kiosk mode={CurrentDisplayState.Kiosk.Mode}");
                return;
            }

            // Rejected values get the unrecognized-key screen but no activation, no API call and
            // no resident lookup.
            if (!IsValidKeyValue(keyId))
            {
                // For now log a warning, but later, once we understand better how many scenarios and what variety of
                // spurious key responses might might occur, maybe we should get a little more verbose than this.

                Logger.Warn($"Invalid or unrecognized key id ({keyId}) has been inserted. Ignoring this key insert event.");
                Engine.ProcessInternalEngineAction(InternalEngineActionType.ActivateUnrecognizedKeyCard);
                SendCurrentDisplayStateMessage($"Invalid or unrecognized key inserted.(id={keyId})");
                return;
            }

            Logger.Trace($"KeyInserted(): Try to activate key: {keyId}");

            // Blocks while the API is called; KeyRemoved sees Kiosk.IsActivating during this time
            // and leaves deactivation to the check below.
            ActivateResidentKeyCard(keyId);

            Logger.Trace($"KeyInserted(): Activation complete. KeySlotStatus={CurrentDisplayState.KeySlotStatus}");

            // This completes a removal that KeyRemoved postponed because an activation was in
            // progress.
            if (CurrentDisplayState.KeySlotStatus == KeySlotStatusType.Empty)
            {
                Logger.Warn($"Key removed during activation. Deactivating...");
                DeactivateCurrentlyActivatedKey();
                return;
            }

            // Skip sending a reply to the kiosk display if the kiosk is being impersonated by a manager.

            if (CurrentDisplayState.Kiosk.IsImpersonating) return;

            SendCurrentDisplayStateMessage("Resident Key Inserted");
        }

        /// <summary>
        /// Marks the slot Empty and deactivates the current session. Out-of-range keys are only
        /// warned about and still deactivate. During an activation, the work is deferred to
        /// KeyInserted's check after ActivateResidentKeyCard returns.
        /// </summary>
        public void KeyRemoved(int keyId, bool isManagerKey = false)
        {
            Logger.Trace("KeyRemoved()");
            if (Logger.IsInfoEnabled)
            {
                var keyMsg = $"\n<KeyRemoved>:{keyId}";
                if (isManagerKey) { keyMsg += "-M"; }
                Logger.Info(keyMsg);
            }

            SetEngineKeySlotState(KeySlotStatusType.Empty);

            if (!IsValidKeyValue(keyId))
            {
                // For now log a warning, but later, once we understand better how many scenarios and what variety of
                // spurious key responses might might occur, maybe we should get a little more verbose than this.

                Logger.Warn("Key card values >= 65534 are internal and never activated.)");
            }

            Logger.Debug($"KeyRemoved(): CurrentDisplayState.Kiosk.IsActivating={CurrentDisplayState.Kiosk.IsActivating}");

            // Deactivating now would run alongside the activation that KeyInserted is still
            // performing.
            if (CurrentDisplayState.Kiosk.IsActivating)
            {
                Logger.Debug("KeyRemoved(): Postpone deactivation until current activation has completed.");
                return;
            }

            DeactivateCurrentlyActivatedKey();

        }

        /// <summary>
        /// Reached only through AutoActivateAfterBootstrapped after a manager key has restarted the
        /// kiosk.
        /// </summary>
        private void ActivateKioskManagersView()
        {
            Logger.Trace("ActivateKioskManagersView()");
            Engine.ProcessInternalEngineAction(InternalEngineActionType.ActivateManagersKeyCard);
            SendCurrentDisplayStateMessage("ActivateKioskManagersView()");
        }

        /// <summary>
        /// Looks up the profile by key. It then tells the engine that activation started, sends
        /// that state so the display shows progress during the API call, and builds the resident's
        /// state. If that fails, it either restarts the kiosk or shows the unrecognized-key screen.
        /// On success it starts the idle timer and finishes with ActivateResidentKeyCard.
        /// </summary>
        private void ActivateResidentKeyCard(int keyCardId)
        {
            Logger.Trace($"ActivateResidentKeyCard(keyCardId={keyCardId})");
            // The first profile with this key wins if several share it.
            var residentProfile = CurrentDisplayState.Kiosk.ResidentProfiles.FirstOrDefault(r => r.KeyCardId == keyCardId);

            if (residentProfile == null)
            {
                Logger.Debug($"Resident with key {keyCardId} was not found. There are currently {CurrentDisplayState.Kiosk.ResidentProfiles.Count} resident profiles in the kiosk state table.");
                Logger.Warn($"Resident key {keyCardId} is not associated to a resident on this kiosk. Showing the 'Unrecognized Key' message.");
                Engine.ProcessInternalEngineAction(InternalEngineActionType.ActivateUnrecognizedKeyCard);
                SendCurrentDisplayStateMessage("ActivateResidentKeyCard(): UnrecognizedKeyCard");
                return;
            }

            Logger.Info(!CurrentDisplayState.Kiosk.IsImpersonating
                ? $"Valid resident key detected. (key={keyCardId}  name={residentProfile.Name}  id={residentProfile.ResidentId}"
                : $"\nKiosk manager is impersonating the resident with key={keyCardId}   name={residentProfile.Name}   id={residentProfile.ResidentId}");

            // Sent before InitializeResidentState so the display can show the activating state
            // while the API call runs.
            Engine.ProcessInternalEngineAction(InternalEngineActionType.StartResidentActivation, keyCardId);
            SendCurrentDisplayStateMessage("ActivateResidentKeyCard(): Activating...");
            // #################################################
            // ### Get the resident's messages from the API. ###
            // #################################################

            var residentState = InitializeResidentState(residentProfile);

            // InitializeResidentState() calls the API method and adds the most recent messages to the ResidentState instance.
            //  - If the call to the API succeeded then we take normal actions.

            if (residentState == null)
            {
                // With the rebooting flag set, the kiosk restarts and then reactivates this same
                // key as a resident through AutoActivateAfterBootstrapped.
                if (CurrentDisplayState.Kiosk.IsRebooting)
                {
                    // The resident activation failed with most likely cause being that the kiosk client was not able to
                    // download the necessary media files required to display the resident's information.
                    Logger.Warn($"Resident initialization failed for key {residentProfile.KeyCardId}.\n*** Rebooting the kiosk.");
                    ReBootstrapTheKiosk("Resident state initialization failed.", residentProfile.KeyCardId, false);
                    return;
                }

                Logger.Warn($"Unable to initialize the resident with key {keyCardId}. Show the Urecognized Key message.");
                Engine.ProcessInternalEngineAction(InternalEngineActionType.ActivateUnrecognizedKeyCard);
                SendCurrentDisplayStateMessage("ActivateResidentKeyCard(): Initialization Failure. UnrecognizedKeyCard");
                return;
            }

            // Impersonated sessions never get an idle timer; a normal session starts a new one
            // here.
            if (CurrentDisplayState.Kiosk.IsImpersonating)
            {
                Logger.Debug($"Resident session timer is NOT activated while impersonating. Key={residentState.KeyCardId}  Name={residentState.Name}  Id={residentState.Id}");
                DestroyResidentInactivityTimer();
            }
            else
            {
                StartResidentInactivityTimer();
            }

            Logger.Debug("Resident state for " + residentState.Name + " was refreshed from the API.\nUpdating display state to represent Resident Welcome.");

            // Called directly on the engine rather than through ChangeState, so ResetTimers does
            // not run for this step; the timer was started just above.
            Engine.ProcessUserAction(UserActionType.ActivateResidentKeyCard, residentState); // This will complete the activation.
        }

        /// <summary>
        /// Builds a ResidentState from the kiosk profile and fills it from the API. When offline,
        /// it falls back to the state saved by SaveResidentState. A security error makes it return
        /// null after telling the engine. Any other failure returns null. The offline flag is
        /// updated on every path except the security one.
        /// </summary>
        private ResidentState InitializeResidentState(KioskResidentProfileState kioskResidentProfileState)
        {
            Logger.Trace($"InitializeResidentState()");

            ResidentState residentState = null;
            var kioskIsOffline = false;

            try
            {
                if (kioskResidentProfileState == null)
                {
                    Logger.Fatal("Fatal error while initializing the resident state.  Resident's profile is null");
                    throw new ArgumentNullException(nameof(kioskResidentProfileState));
                }

                var logMessage = string.Empty;

                if (Logger.IsDebugEnabled)
                {
                    logMessage = $"Initialize Resident State. Id={kioskResidentProfileState.ResidentId}  name={kioskResidentProfileState.Name}  key={kioskResidentProfileState.KeyCardId}\n" +
                                                            $"                               Phase: ";
                }

                // Split(' ') always returns at least one element for a non-null name, so DearName
                // is the first word. For example, a two-word name gives its first word, and a name
                // starting with a space gives an empty DearName. A null name throws and ends in
                // the general catch with a null result.
                var nameParts = kioskResidentProfileState.Name.Split(' ');
                residentState = new ResidentState
                {
                    Id = kioskResidentProfileState.ResidentId,
                    Name = kioskResidentProfileState.Name,
                    DearName = nameParts.Length > 0 ? nameParts[0] : string.Empty,
                    KeyCardId = kioskResidentProfileState.KeyCardId,
                    LanguageCode = kioskResidentProfileState.LanguageCode,
                    ResidentPictureFileName = kioskResidentProfileState.ResidentPictureFileName,
                    MashGoMode = true
                };

                logMessage += "...GenieKiosk";

                // The API receives 2 for an impersonated activation and 1 for a key inserted by
                // the resident.
                var activationMethodId = CurrentDisplayState.Kiosk.IsImpersonating ? 2 : 1;

                // Throws on a non-empty API error message or a failed conversion; the catches
                // below turn that into a fallback or a null result.
                var residentActivationState = GetResidentStateAndLogActivation(residentState.Id, activationMethodId, _maxMessagesPerUser);

                residentState.Messages = residentActivationState.Messages;
                residentState.Users = residentActivationState.Users;
                residentState.MemoryAlbumCollection = residentActivationState.Playlists;
                residentState.PhoneBookUserIds = residentActivationState.PhoneBookUserIds;
                logMessage += "...Done.";

                Logger.Debug(logMessage);

            }
            catch (GenieInternetConnectionException ex)
            {
                // Remembered so UpdateOfflineFlag below marks the kiosk offline even when the
                // saved file is found.
                kioskIsOffline = true;
                Logger.Warn("InitializeResidentState(): The kiosk appears to be off-line: " + ex.BaseExceptionMessage);
                Logger.Info("Falling back. Loading the last successful activation information for this key card id.");
                // Since the kiosk is offline we will attempt to load into memory a previous instance of resident state data.
                // The failure modes for the kiosk being off-line during a resident activation are: No stateful data is found, or a resident doesn't have any new messages, etc.
                // The good news is that the difference in behavior between the resident being treated as if they have no data and them just merely being offline are
                // would appear similar on the surface. a) the resident has no new messages, b) the resident doesn't have any new messages

                if (kioskResidentProfileState != null)
                {
                    // Returns null when no file was saved for this key, so an offline first visit
                    // fails the activation.
                    residentState = ReadSavedResidentState(kioskResidentProfileState.KeyCardId);
                }
            }
            catch (SecurityException ex)
            {
                // Fail safe, reboot the kiosk, so that maybe when it comes back up its current API Key will have 
                // permissions to run the methods needed by the resident.
                Logger.Error(ex, $"Security Exception while activating resident with key {residentState?.KeyCardId}. ** ReBootstrapping the kiosk! **");
                // Returns before UpdateOfflineFlag, so the offline indicator is left as it was.
                Engine.ProcessInternalEngineAction(InternalEngineActionType.ErrorResidentSecurityException, null);
                return null;
            }
            catch (Exception ex)
            {
                // UNEXPECTED  
                Logger.Error("Unexpected exception in InitializeResidentState()");
                Logger.Error(ex);
                // A partly built state from before the exception is discarded so the caller sees a
                // plain failure.
                residentState = null; // Activation failed, treat the key as untrusted.
            }

            if (residentState != null)
            {
                Logger.Info($"Resident Id {residentState.Id}, key {kioskResidentProfileState.KeyCardId} ({kioskResidentProfileState.Name}) has been successfully activated.");
            }

            // A successful call or an unexpected failure clears the offline flag; only the
            // connection exception sets it.
            UpdateOfflineFlag(kioskIsOffline);

            return residentState;
        }

        /// <summary>
        /// Static and uses the shared _apiRequest. An error message from the API becomes an
        /// ApplicationException. Messages, users and playlists are then converted into the kiosk's
        /// state types.
        /// </summary>
        private static ResidentActivationState GetResidentStateAndLogActivation(int residentId, int activationMethod, int maxMessagesPerUser)
        {
            Logger.Trace($"GetResidentStateAndLogActivation(residentId:{residentId}, activationMethod:{activationMethod})");

            var apiModel = _apiRequest.GetResidentActivationInfo(residentId, activationMethod, maxMessagesPerUser);

            // Only a non-empty ErrorMessage counts as failure; null or an empty string lets the
            // result through.
            if (!string.IsNullOrEmpty(apiModel.ErrorMessage))
            {
                throw new ApplicationException(apiModel.ErrorMessage);
            }

            var messages = ConvertToMessageState(apiModel.Messages);
            var users = ConvertToUserState(apiModel.Users);
            var playlists = ConvertToMemoryAlbumCollectionState(apiModel.Playlists, residentId);
            var residentPhoneBookUserIds = apiModel.PhoneBookUserIds;

            var state = new ResidentActivationState
            {
                ResidentActivated = apiModel.ResidentActivated,
                Messages = messages, 
                Users = users,
                PhoneBookUserIds = residentPhoneBookUserIds,
                Playlists = playlists
            };

            return state;
        }

        /// <summary>
        /// Builds the memory albums from the API playlists. It keeps only media whose local file
        /// exists and skips albums left with none. It then fills in missing covers and returns the
        /// albums sorted by SortSortAlbums.
        /// </summary>
        private static MemoryAlbumCollectionState ConvertToMemoryAlbumCollectionState(IEnumerable<ResidentPlaylistModel> residentPlaylists, int residentId)
        {
            var mediaCollectionState = new MemoryAlbumCollectionState();
            var folderName = BlobUrlHelper.GetContainerName(residentId);

            foreach (var playlist in residentPlaylists.Where(p => p.PlaylistBlobs != null && p.PlaylistBlobs.Any()))
            {
                if (playlist.PlaylistBlobs == null) continue;

                // Files that have not been downloaded to this kiosk are dropped; for example, a
                // playlist of three blobs with one on disk becomes an album with one item.
                var albumMedia = playlist.PlaylistBlobs.Where(b => File.Exists(BlobUrlHelper.GetLocalPath(b.ContainerName, b.BlobName))).ToList();
                
                // If any memory playlist has no playable media then don't add it.
                if (!albumMedia.Any()) continue;

                // The cover path uses the resident's own container name, while media items use
                // each blob's ContainerName.
                var coverPictureName = !string.IsNullOrEmpty(playlist.CoverImageBlobName) ? BlobUrlHelper.GetLocalPath(folderName, playlist.CoverImageBlobName) : null;

                // An item counts as new until it has a LastViewDate, and a missing CreateDate is
                // replaced by the current time.
                var album = new MemoryAlbumState
                {
                    Id = playlist.Id,
                    SortOrder = playlist.SortOrder,
                    CoverPictureBlobName = coverPictureName,
                    Description = playlist.Description,
                    Name = playlist.Name,
                    IsSlideShow = playlist.IsSlideShow,
                    AlbumMediaItems = albumMedia.Select(m => 
                        new MemoryAlbumMediaItemState
                        {
                            Id = m.Id,
                            GenieMediaItem = new GenieMediaItemState
                            {
                                BlobName = m.BlobName,
                                ContainerName = m.ContainerName,
                                ContentType = BlobUrlHelper.GetContentType(m.ContentType),
                                Title = m.Title,
                                Description = m.Description,

                            },
                            Description = m.Description,
                            Title = m.Title,
                            UploadedByUser = m.AddedBy,
                            DateAdded = m.CreateDate ?? DateTimeOffset.Now, 
                            IsNew = m.LastViewDate == null,
                            IsSelected = false,
                            AskToReplayMedia = false,
                            MediaPlayerStatus = MediaStatusType.None,
                            DateLastViewed = m.LastViewDate
                        }).ToList()
                };
                // HasNew drives SortAlbums, which puts albums with unseen media first.
                album.HasNew = album.AlbumMediaItems.Any(mi => mi.IsNew);
                mediaCollectionState.MemoryAlbums.Add(album);

                // If the album doesn't have a cover picture then use its first image, if any.
                if (string.IsNullOrEmpty(album.CoverPictureBlobName))
                {
                    // Used only when the playlist named no cover; an album of videos alone keeps
                    // an empty cover.
                    var firstImage = album.AlbumMediaItems.FirstOrDefault(i => i.GenieMediaItem.ContentType == ResidentMediaContentType.Image);
                    if (firstImage != null)
                    {
                        var imagePath = BlobUrlHelper.GetLocalPath(firstImage.GenieMediaItem.ContainerName, firstImage.GenieMediaItem.BlobName);
                        album.CoverPictureBlobName = imagePath;
                    }
                }
            }

            return SortAlbums(mediaCollectionState);

        }

        /// <summary>
        /// Converts API messages to display messages. A message whose first blob is missing locally
        /// is skipped, while one without blobs is kept. The content type decides which media fields
        /// are copied, and user picture URLs are rewritten through BlobUrlHelper.
        /// </summary>
        private static List<ResidentMessageState> ConvertToMessageState(List<Message> messagesResult)
        {
            var messages = new List<ResidentMessageState>();

            foreach (var m in messagesResult)
            {
                // MessageBlobs must be non-null for every message; only the first blob is checked
                // for a local file.
                var hasBlob = m.MessageBlobs.Any();
                if (hasBlob && !File.Exists(BlobUrlHelper.GetLocalPath(m.MessageBlobs.First().ContainerName, m.MessageBlobs.First().BlobName)))
                {
                    // For whatever reason the media item file is not in the directory accessible to the kiosk.
                    // Let's just skip this message.
                    continue;
                }

                // Text wins over blobs, so a message with both text and a voice file is shown as
                // text.
                var mediaType = DeriveResidentMessageContentType(m);
                var isVoiceMessage = hasBlob && mediaType == ResidentMediaContentType.MessageVoice;
                var blobName = isVoiceMessage ? m.MessageBlobs.First().BlobName : null;
                var duration = isVoiceMessage ? m.MessageBlobs.First().Duration : null;

                var message = new ResidentMessageState
                {
                    MessageContent = mediaType,
                    CreateDate = m.CreateDate,
                    Description = m.Description,
                    Id = m.Id,
                    MessageThreadId = m.MessageThreadId,
                    Subject = m.Subject,
                    Text = m.Text,
                    UserId = m.UserId,
                    UserNickname = m.UserNickname,
                    UserPicture = m.UserPicture,
                    UserPictureLarge = m.UserPictureLarge,
                    Username = m.Username,
                    VoiceBlobName = blobName,
                    VoiceDuration = duration,
                    MessageStatus = m.IsOpened ? ResidentMessageStatusType.Read : ResidentMessageStatusType.Created
                };

                // Only the first blob is used for the media fields; any others are ignored.
                var blob = m.MessageBlobs.FirstOrDefault();

                message.MessageMedia = new ResidentMessageMediaState
                {
                    Id = message.Id,
                    GenieMediaItem = new GenieMediaItemState
                    {
                        ContentType = mediaType,
                        Description = m.Description,
                    }
                };

                switch (message.MessageMedia.GenieMediaItem.ContentType)
                {
                    case ResidentMediaContentType.MessageText:
                        message.MessageMedia.GenieMediaItem.TextMessage = m.Text;
                        break;
                    case ResidentMediaContentType.MessageVoice:
                        if (blob != null)
                        {
                            message.MessageMedia.GenieMediaItem.BlobName = blob.BlobName;
                            message.MessageMedia.GenieMediaItem.ContainerName = blob.ContainerName;
                            message.MessageMedia.GenieMediaItem.Duration = blob.Duration;
                        }
                        break;
                    case ResidentMediaContentType.Image:
                    case ResidentMediaContentType.Video:
                        if (blob != null)
                        {
                            message.MessageMedia.GenieMediaItem.BlobName = blob.BlobName;
                            message.MessageMedia.GenieMediaItem.ContainerName = blob.ContainerName;
                            message.MessageMedia.GenieMediaItem.Duration = blob.Duration;
                            message.MessageMedia.GenieMediaItem.Rotate = blob.Rotate;
                        }
                        break;
                    default:
                        // A content type with no case here throws. InitializeResidentState's
                        // general catch then turns the whole activation into a failure; the None
                        // case below is still matched before default.
                        throw new ArgumentOutOfRangeException();
                    case ResidentMediaContentType.None:
                        break;
                }

                // Fix up the urls of the user's images so that they point to local or cloud media.
                message.UserPicture = BlobUrlHelper.GetUserPicturePath(message.UserPicture, m.UserId, true);
                message.UserPictureLarge = BlobUrlHelper.GetUserPicturePath(message.UserPictureLarge, m.UserId, false);

                messages.Add(message);
            }

            // The count covers only messages kept after skipping those with missing files.
            Logger.Debug($"Successfully retrieved {messages.Count} resident messages.");
            return messages;
        }

        /// <summary>
        /// Users are ordered by name; the same picture yields the large and small URLs through the
        /// flag passed to GetUserPicturePath.
        /// </summary>
        private static List<ResidentUserState> ConvertToUserState(IEnumerable<ResidentUser> userResult)
        {
            return userResult.OrderBy(u => u.Name)
                .Select(user => new ResidentUserState
                {
                    Id = user.Id,
                    Name = user.Name,
                    ImageUrl = BlobUrlHelper.GetUserPicturePath(user.Picture, user.Id, false),
                    ImageSmallUrl = BlobUrlHelper.GetUserPicturePath(user.Picture, user.Id, true),
                    NickName = user.Nickname,
                    Role = user.Role,
                    IsEmailVerified = user.IsEmailVerified,
                    LastLogin = user.LastLogin,
                    IsSelected = false
                }).ToList();
        }

        /// <summary>
        /// Albums with new media come first and the rest follow, each group ordered by SortOrder.
        /// For example, A (order 2, new), B (order 1, not new) and C (order 3, new) become A, C, B.
        /// OrderBy is stable, so equal SortOrder values keep their input order.
        /// </summary>
        private static MemoryAlbumCollectionState SortAlbums(MemoryAlbumCollectionState albumCollectionState)
        {
            // Sort to get the memory albums with new media...
            var hasNewMediaAlbums = albumCollectionState.MemoryAlbums.Where(a => a.HasNew).OrderBy(a => a.SortOrder).ToList();
            // ... them sort to get the remaining albums.
            var hasNoNewMediaAlbums = albumCollectionState.MemoryAlbums.Where(a => !a.HasNew).OrderBy(a => a.SortOrder).ToList();
            // Combine the two sorted lists

            var sortedMemoryAlbums = new MemoryAlbumCollectionState
            {
                MemoryAlbums = new List<MemoryAlbumState>()
            };

            sortedMemoryAlbums.MemoryAlbums.AddRange(hasNewMediaAlbums);
            sortedMemoryAlbums.MemoryAlbums.AddRange(hasNoNewMediaAlbums);

            return sortedMemoryAlbums;
        }

        /// <summary>
        /// Non-empty text always gives MessageText. Otherwise the first blob's content type is
        /// used, and a message with neither gives None.
        /// </summary>
        private static ResidentMediaContentType DeriveResidentMessageContentType(Message messageModel)
        {
            if (!string.IsNullOrEmpty(messageModel.Text))
            {
                return ResidentMediaContentType.MessageText;
            }

            return messageModel.MessageBlobs.Any() ? BlobUrlHelper.GetContentType(messageModel.MessageBlobs.First().ContentType) : ResidentMediaContentType.None;
        }


        /// <summary>
        /// Ends the current session and returns to ambient mode. If a deactivation is already under
        /// way, it only resets the engine. Otherwise it saves the resident's state, stops the
        /// activation, logs the deactivation to the API and shows a goodbye. Connection and other
        /// errors are caught, and the kiosk still falls through to ambient mode.
        /// </summary>
        private void DeactivateCurrentlyActivatedKey()
        {
            Logger.Trace("DeactivateCurrentlyActivatedKey()");
            try
            {
                // A deactivation already in progress skips saving and API logging and goes
                // straight to ambient mode.
                if (CurrentDisplayState.Kiosk.IsDeActivating && CurrentDisplayState.Kiosk.Mode != KioskModeType.Ambient)
                {
                    Engine.ResetToAmbientMode();
                    SendCurrentDisplayStateMessage("DeactivateCurrentlyActivatedKey(): Reset To Ambient Mode");
                    return;
                }

                // Saved before StopResidentActivation, while the resident is still in the state,
                // so an offline activation later can reload it.
                SaveResidentState();
                Engine.ProcessInternalEngineAction(InternalEngineActionType.StopResidentActivation);

                // API logging happens only for a session that reached UserDetected with a
                // resident; a failed or unrecognized activation is not logged.
                if (CurrentDisplayState.Kiosk.Mode == KioskModeType.UserDetected && CurrentDisplayState.Resident != null)
                {
                    var postData = new ResidentActivityData
                    {
                        DeactivationMethod = CurrentDisplayState.Kiosk.ResidentSessionTimedOut ? "Resident Timed Out" : "Resident Key Out"
                    };

                    _apiRequest.LogResidentActivity(CurrentDisplayState.Resident.Id, ActivityType.Deactivation, postData);
                    // The successful API call shows the kiosk is online, so the offline indicator
                    // is cleared.
                    UpdateOfflineFlag(false);
                    Logger.Info($"Resident Id {CurrentDisplayState.Resident.Id}, Key {CurrentDisplayState.Resident.KeyCardId} ({CurrentDisplayState.Resident.Name}) has been deactivated.");

                    if (!CurrentDisplayState.Kiosk.ResidentSessionTimedOut)
                    {
                        SendCurrentDisplayStateMessage("Good bye to " + CurrentDisplayState.Resident.Name);
                        // Blocks the calling thread for 5.5 seconds so the goodbye stays on screen
                        // before the ambient reset below replaces it; timed-out sessions skip the
                        // goodbye and the wait.
                        Thread.Sleep(5500);
                    }
                }

                // Returning here skips the final send, so no duplicate ambient state is sent.
                if (CurrentDisplayState.Kiosk.Mode == KioskModeType.Ambient)
                {
                    Logger.Debug("Kiosk is already in ambient mode. Do nothing.");
                    return;
                }

            }
            catch (GenieInternetConnectionException ex)
            {
                UpdateOfflineFlag(true, ex.BaseExceptionMessage);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception in DeactivateCurrentlyActivatedKey()");
                Logger.Error(ex);
            }

            // Reached after a normal deactivation outside ambient mode and after any caught
            // exception, so the kiosk always ends in ambient mode.
            ChangeStateToAmbientMode();
            SendCurrentDisplayStateMessage("DeactivateCurrentlyActivatedKey(): ChangeStateToAmbientMode()");
        }
        #endregion Implementation of IStateEngineClient

        #region ResetTimers
        /// <summary>
        /// Runs after every ChangeState. In UserDetected mode the resident timer restarts, pushing
        /// the timeout back. In the info view the timeout restarts, except while a memory album is
        /// shown, where it is removed so playback is not cut off. Any other mode, including
        /// UserDetected, ends the info timer.
        /// </summary>
        private void ResetTimers()
        {
            if (CurrentDisplayState.Kiosk.Mode == KioskModeType.UserDetected)
            {
                RestartResidentInactivityTimer();
            }

            if (CurrentDisplayState.Kiosk.Mode == KioskModeType.GenieInfoDisplay)
            {
                if (CurrentDisplayState.State == DisplayStateType.ShowingGenieInfoMemoryAlbum)
                {
                    DestroyGenieInfoModeTimer();
                    return;
                }

                StartGenieInfoModeTimer(); // This will cancel and reset any prior timer
                return;
            }

            // An action that leaves the info view ends its timeout.
            DestroyGenieInfoModeTimer();
        }
        #endregion
    }
}
