/*
 * Plain data holder for one media blob: its names, path, an optional size and a flag marking it
 * for MP3 conversion.
 */
namespace SELDELOR.Genie.MediaSync
{
    public class MediaBlobModel
    {
        public string BlobName { get; set; }
        public string Path { get; set; }
        public string Filename { get; set; }
        public string FullName { get; set; }
        public string FilenameOrigin { get; set; }
        public long? Size { get; set; }
        public bool IsConvertToMp3 { get; set; } = false;
    }
}
