namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.VoiceRecorder
{
    /// <summary>
    /// Records the resident's voice message from the kiosk's microphone into a WAV file.
    /// </summary>
    public interface IGenieVoiceRecorder
    {
        void NewRecordingSession();

        void StartRecording();

        /// <returns>The WAV file's path, "TOO SHORT" for a clip under the minimum length, or null on an error.</returns>
        string StopRecordingAndCreateWavFile();
    }
}
