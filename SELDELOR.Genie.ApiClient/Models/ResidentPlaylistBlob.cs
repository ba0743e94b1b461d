/*
 * One item of a resident playlist: an id, its blob's container, name and content type, and its
 * title and description. It also records who added it and nullable creation and last-viewed times.
 */
using System;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentPlaylistBlob
    {
        public int Id { get; set; }
        public string ContainerName { get; set; }
        public string BlobName { get; set; }
        public string ContentType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string AddedBy { get; set; }
        public DateTimeOffset? CreateDate { get; set; }
        public DateTimeOffset? LastViewDate { get; set; }
    }
}
