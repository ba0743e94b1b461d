/*
 * One media blob's container, path and file name. It also has a nullable size and two independent
 * flags for normal and large thumbnails.
 */
namespace SELDELOR.Genie.ApiClient.Models
{
    public class MediaBlob
    {
        public string ContainerName { get; set; }
        public string MediaPath { get; set; }
        public string Filename { get; set; }
        public long? Size { get; set; }
        public bool UseThumbnail { get; set; }
        public bool UseLargeThumbnail { get; set; }
    }
}
