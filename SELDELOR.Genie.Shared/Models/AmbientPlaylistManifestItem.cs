/*
 * Pairs a playlist media item's id with its Duration.
 */
namespace SELDELOR.Genie.Shared.Models
{
    public class AmbientPlaylistManifestItem
    {
        public int MediaItemId { get; set; }
        public int Duration { get; set; }
    }
}
