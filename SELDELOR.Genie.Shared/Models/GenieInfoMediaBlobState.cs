/*
 * One Genie info media blob in the kiosk's manual or promotional list, located by container and
 * blob name, with its order, selection flag, player status and replay prompt.
 */
using SELDELOR.Genie.Shared;

namespace SELDELOR.Genie.Shared.Models
{
    public class GenieInfoMediaBlobState
    {
        public int Id { get; set; }
        public int Order { get; set; }
        public string ContainerName { get; set; }
        public string BlobName { get; set; }
        public string ContentType { get; set; }
        public bool IsSelected { get; set; }
        public MediaStatusType MediaPlayerStatus { get; set; }
        public bool AskToReplayMedia { get; set; }
    }
}
