/*
 * Names one ambient media file; GenieRules looks for it at ContainerName\BlobName under the local
 * media root.
 */
namespace SELDELOR.Genie.Shared.Models
{
    public class AmbientMediaBlob
    {
        public int MediaItemId { get; set; }
        public AmbientMediaType MediaType { get; set; }
        public string ContainerName { get; set; }
        public string BlobName { get; set; }
        public string ContentType { get; set; }
    }
}
