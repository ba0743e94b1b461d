/*
 * Records voice clips to a WAV file through the Windows MCI string interface in winmm.dll, using
 * one device alias for the whole session. A caller runs NewRecordingSession to open the device and
 * pick a file path, then StartRecording to begin capture and the one-second timer.
 * StopRecordingAndCreateWavFile then stops, saves and closes, and CleanUpResources runs at the
 * end. The timer counts RecordingSeconds and raises WarningEvent and ExceededEvent at most once
 * each per session; the recorder itself does not stop capture when they fire. Limits and paths
 * come from appSettings, with built-in defaults.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.WPFCarouselControl;
using SELDELOR.Genie.Kiosk.Shared;
using NLog;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.VoiceRecorder
{
   public  class GenieVoiceRecorder : IGenieVoiceRecorder
   {
      /// <summary>
      /// Set once the warning has been raised, so WarningEvent fires only once per session;
      /// NewRecordingSession clears it.
      /// </summary>
      private bool _isInWarningTime;

      /// <summary>
      /// A reply buffer shared by every MCI call; only RecordingStatus passes its 255 capacity, so
      /// that the device mode text can be read back.
      /// </summary>
      private readonly StringBuilder _sb = new StringBuilder(255);
      
      /// <summary>
      /// Created by each NewRecordingSession; StopTimer and CleanUpResources can set it back to
      /// null.
      /// </summary>
      private DispatcherTimer _voiceRecordingTimer;
      /// <summary>
      /// Read from configuration and exposed through SecondsPerTick; the timer itself ticks every
      /// second.
      /// </summary>
      private int _secondsPerTick;
      private int _warningSeconds;
      private int _maxRecordingSeconds;
      private Logger _logger;
      private int _minRecordingSeconds;
      private string _tempFileFolder;
      /// <summary>
      /// MCI command interface: it returns zero on success and writes any reply text into
      /// retString.
      /// </summary>
      [DllImport("winmm.dll")]
      private static extern int mciSendString(string command, StringBuilder retString, int returnLength, IntPtr callback);

      public event EventHandler WarningEvent;
      public event EventHandler ExceededEvent;
      public event EventHandler TooShortEvent;
      /// <summary>
      /// True when fewer ticks were counted than the minimum. With the default of 5, a 4-second
      /// clip is too short and a 5-second one is not.
      /// </summary>
      public bool RecordingLessThanMinimumConfigured => RecordingSeconds < _minRecordingSeconds;

      public int RecordingSeconds { get; private set; }

      public int MinRecordingSeconds => _minRecordingSeconds;
      public int MaxRecordingSeconds => _maxRecordingSeconds;
      public int WarningSeconds => _warningSeconds;
      public int SecondsPerTick => _secondsPerTick;

      public string VoiceRecordingWavFile { get; private set; }

      private string TempFilePrefix { get; set; }

      private string CaptureSettings { get; set; }
      
      public bool ExceededMaxRecordingTime { get; private set; }

      public GenieVoiceRecorder()
      {
         
         ReadConfiguredParameters();
      }

      public void StartRecording()
      {
         // Without a path from a successful NewRecordingSession, nothing is recorded, and the
         // timer, which may not exist yet, is not touched.
         if (string.IsNullOrEmpty(VoiceRecordingWavFile))
            return;

         mciSendString("record genievoice", _sb, 0, IntPtr.Zero);
         _voiceRecordingTimer.Start();
      }

      public void NewRecordingSession()
      {
         // If the open fails, the path is cleared, so StartRecording does nothing, and the method
         // returns before the timer and counters are reset.
         var r = mciSendString("open new Type waveaudio Alias genievoice", _sb, 0, IntPtr.Zero);
         if (r != 0)
         {
            VoiceRecordingWavFile = null;
            return;
         }

         // Applies the capture format, either the configured one or the 16-bit stereo 48 kHz
         // default, to the freshly opened device.
         mciSendString(CaptureSettings, null, 0, IntPtr.Zero);
         
         // A new GUID per session keeps file names unique; the configured prefix is what
         // DeleteAudioTempFiles later matches.
         VoiceRecordingWavFile = Path.Combine(TemporaryWorkingFolder, $"{TempFilePrefix}{Guid.NewGuid()}.wav");

         _voiceRecordingTimer = new DispatcherTimer() {Interval = new TimeSpan(0, 0, 1)};
         _voiceRecordingTimer.Tick += OnVoiceRecordingTimerElapsed;
         // The timer starts ticking with the recording, in StartRecording.
         _voiceRecordingTimer.IsEnabled = false;
         RecordingSeconds = 0;
         _isInWarningTime = false;
         ExceededMaxRecordingTime = false;
      }
      private void OnVoiceRecordingTimerElapsed(object source, EventArgs e)
      {
         // Each tick is one second, so the count is the recorded length in whole seconds.
         RecordingSeconds++;

         // With the defaults, a warning limit of 150 and a maximum of 180, the warning fires on
         // tick 151 and the exceeded event on tick 181. If the warning limit is above the maximum,
         // the warning is never raised once the maximum has been passed.
         if (RecordingSeconds > WarningSeconds && !_isInWarningTime && !ExceededMaxRecordingTime)
         {
            _isInWarningTime = true;
            WarningEvent?.Invoke(this, e);
         }

         if (RecordingSeconds > MaxRecordingSeconds && !ExceededMaxRecordingTime)
         {
            ExceededMaxRecordingTime = true;
            ExceededEvent?.Invoke(this, e);
         }
      }

      public string RecordingStatus()
      {
         // The wait flag makes the call return only after the device has written its mode text
         // into the buffer.
         var r = mciSendString("status genievoice mode wait", _sb, 255, IntPtr.Zero);
         if (r != 0) //  If there was an error the string will be indeterminate. Risky to assume "not recording"
            return string.Empty;

         return _sb.ToString();
      }

      private void LogException(Exception ex, string message = null)
      {
         GetLogger().Error(ex, message);
      }

      /// <returns>The wav file path, "TOO SHORT" if the recorded voice clip was shorter than the configured minimum, or null if an error occurred. After a too short or failed recording NewRecordingSession should be called again</returns>
      public string StopRecordingAndCreateWavFile()
      {
         // The timer is stopped first, so RecordingSeconds no longer changes while the length is
         // checked and the file is saved.
         StopTimer();
         //Stop
         //Save to file
         //Close
         // The device is closed on every failure too, so the next session can open it again.
         if (RecordingStatus() != "recording")
         {
            mciSendString("close genievoice wait", _sb, 0, IntPtr.Zero);
            return null;
         }

         var r = mciSendString("stop genievoice wait", _sb, 0, IntPtr.Zero);
         if (r == 0)
         {
            // The too-short check runs only after a successful stop, so a short clip is closed and
            // reported without being saved.
            if (RecordingLessThanMinimumConfigured)
            {
               GetLogger().Warn($"The voice recording was {RecordingSeconds} seconds. Less than the configured minimum {_minRecordingSeconds}. Not sending.");
               //tidy up
               mciSendString("close genievoice wait", _sb, 0, IntPtr.Zero);
               TooShortEvent?.Invoke(this,EventArgs.Empty);
               return "TOO SHORT";
            }

            // The path is quoted so that a folder containing spaces stays one MCI argument.
            var saveRetValue = mciSendString("save genievoice \"" + VoiceRecordingWavFile + "\" wait", _sb, 0, IntPtr.Zero);
            if (saveRetValue == 0)
            {
               var closeRetValue = mciSendString("close genievoice wait", _sb, 0, IntPtr.Zero);
               // The path is returned only when both save and close succeed.
               if (closeRetValue == 0)
                  return VoiceRecordingWavFile;
            }
         }

         // Reached when stop, save or close fails; close is attempted again, and null tells the
         // caller that no file is usable.
         mciSendString("close genievoice wait", _sb, 0, IntPtr.Zero);
         return null;
      }

      public void CleanUpResources()
      {
         StopTimer();
         // The timer is dropped even when StopTimer kept it, because in that case it was not
         // running.
         _voiceRecordingTimer = null;
         // A session still open is closed, so the next one can open the device.
         mciSendString("close genievoice wait", _sb, 0, IntPtr.Zero);
         DeleteAudioTempFiles();

      }

      private Logger GetLogger()
      {
         // The logger is created on first use and then cached.
         return _logger ??= LogManager.GetCurrentClassLogger();
      }

      private void StopTimer()
      {
         if (_voiceRecordingTimer == null)
            return;

         // Only a running timer is stopped and released; a timer that never started is left in
         // place.
         if (_voiceRecordingTimer.IsEnabled)
         {
            _voiceRecordingTimer.Stop();
            _voiceRecordingTimer = null;
         }
      }
      private void ReadConfiguredParameters()
      {
        
        // An empty or missing setting falls back to the built-in capture format.
        CaptureSettings = ConfigurationManager.AppSettings["RecorderCaptureSettings"];
        if (string.IsNullOrEmpty(CaptureSettings))
           CaptureSettings = "set genievoice time format ms bitspersample 16 channels 2 samplespersec 48000 bytespersec 192000 alignment 4";

         // May be null; the file name is then just the GUID, and DeleteAudioTempFiles skips its
         // sweep.
         TempFilePrefix = ConfigurationManager.AppSettings["TempFilePrefix"];
         
         // Each numeric setting that is missing or not an integer falls back to its default: 5,
         // 150, 180 and 5 seconds.
         if (!int.TryParse(ConfigurationManager.AppSettings["VoiceRecordingTimerSecsPerTick"], out _secondsPerTick))
            _secondsPerTick = 5;

         if (!int.TryParse(ConfigurationManager.AppSettings["VoiceRecordingWarningTimeSecs"], out _warningSeconds))
            _warningSeconds = 150;

         if (!int.TryParse(ConfigurationManager.AppSettings["VoiceRecordingMaxMessageTimeSecs"], out _maxRecordingSeconds))
            _maxRecordingSeconds = 180;

         if (!int.TryParse(ConfigurationManager.AppSettings["VoiceRecordingMinMessageTimeSecs"], out _minRecordingSeconds))
            _minRecordingSeconds = 5;
      }

      private string TemporaryWorkingFolder
      {
         get
         {
            // Resolved once and cached: the configured folder, or the system temp path when none
            // is set.
            if (string.IsNullOrEmpty(_tempFileFolder))
            {
               _tempFileFolder = ConfigurationManager.AppSettings["VoiceRecorderTempFileFolder"];
               if (string.IsNullOrEmpty(_tempFileFolder))
                  _tempFileFolder = Path.GetTempPath();
            }

            return _tempFileFolder;
         }
      }

      private void DeleteAudioTempFiles()
      {
         try
         {
            if (string.IsNullOrEmpty(TempFilePrefix))
               return;

            //just in case any left around (shouldn't be needed though)
            var files = Directory.GetFiles(TemporaryWorkingFolder, TempFilePrefix + "*.*");
            foreach (var f in files)
            {
               var fi = new FileInfo(f);
               // Only files last accessed more than a day ago are removed, so recently used files,
               // such as the current session's, are left alone.
               if (fi.LastAccessTime < DateTime.Now.AddDays(-1))
                  fi.Delete();
            }
         }
         catch (Exception exception)
         {
            // Any failure is logged and not rethrown, and it ends the sweep for the remaining
            // files.
            LogException(exception, "Exception in DeleteAudioTempFiles()");
         }
      }
   }
}
