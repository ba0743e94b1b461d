/*
 * An attachment of a message: container and blob name, content type, and optional duration and
 * rotation values.
 */
namespace SELDELOR.Genie.ApiClient.Models
{
    public class MessageBlob
    {
        public string ContainerName { get; set; }
        public string BlobName { get; set; }
        public string ContentType { get; set; }
        public int? Duration { get; set; }
        public int? Rotate { get; set; }
    }
}
