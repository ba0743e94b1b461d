/*
 * A stored media item used by memory album items and message media: blob location, content type,
 * title and text, and optional duration and rotation.
 */
using SELDELOR.Genie.Shared;

namespace SELDELOR.Genie.Shared.Models
{
    public class GenieMediaItemState
    {
        public string BlobName { get; set; }
        public string ContainerName { get; set; }
        public ResidentMediaContentType ContentType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string TextMessage { get; set; }
        public int? Duration { get; set; }
        public int? Rotate { get; set; }
    }
}
