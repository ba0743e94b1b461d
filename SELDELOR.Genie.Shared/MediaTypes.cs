/*
 * Playback statuses and resident content kinds. Aliases such as Started and VideoStarted share
 * Playing's value, so a switch cannot list two names of one value as separate cases.
 */
namespace SELDELOR.Genie.Shared
{
    public enum MediaStatusType
    {
        None = 0,
        Playing,
        Started = Playing,
        VideoStarted = Playing,
        Ended,
        VideoEnded = Ended,
        Complete = Ended,
        Finished = Ended,
        VideoPlayStop = Ended,
        SlideShowNextItem,
        SlideShowTimerStart = SlideShowNextItem,
        Paused,
        Ready,
        ResidentMessageSent,
        VideoElapsed,
        NotAvailable,
        NotSeen,
        Stopped,
        Corrupt,
        Error
    }

    public enum ResidentMediaContentType
    {
        None = 0,
        Text,
        MessageText = Text,
        Audio,
        MessageVoice = Audio,
        Image,
        ImageWithoutAudio = Image,
        Video,
        /// <summary>
        /// ImageWithOptionalAudio has no alias and follows Video (4), so it is 5.
        /// </summary>
        ImageWithOptionalAudio
    }
}
