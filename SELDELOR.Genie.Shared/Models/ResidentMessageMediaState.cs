/*
 * Media attached to a resident message, given by id and media item.
 */
namespace SELDELOR.Genie.Shared.Models
{
    public class ResidentMessageMediaState
    {
        public int Id { get; set; }
        public GenieMediaItemState GenieMediaItem { get; set; }
    }
}
