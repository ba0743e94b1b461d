/*
 * A resident playlist with its id, sort order, name, description and cover image blob name, a
 * slide-show flag, and its ResidentPlaylistBlob items.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentPlaylistModel
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CoverImageBlobName { get; set; }
        public bool IsSlideShow { get; set; }
        public List<ResidentPlaylistBlob> PlaylistBlobs { get; set; }
    }
}
