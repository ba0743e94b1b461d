/*
 * Plain data holder for a thumbnail blob, with names and paths for a normal and a large version
 * and a flag for whether each is used.
 */
namespace SELDELOR.Genie.MediaSync
{
    public class ThumbnailModel
    {
        public string BlobName { get; set; }
        public string Filename { get; set; }
        public string Path { get; set; }
        public string PathLarge { get; set; }
        public string FullName { get; set; }
        public string FullNameLarge { get; set; }
        public bool UseThumbnail { get; set; }
        public bool UseLargeThumbnail { get; set; }
    }
}
