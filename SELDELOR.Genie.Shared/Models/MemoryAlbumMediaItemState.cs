/*
 * One item in a memory album: the underlying media item plus album-specific sort order, title,
 * uploader, date added and last viewed, a new-item flag, selection, player status and replay
 * prompt.
 */
using System;
using SELDELOR.Genie.Shared;

namespace SELDELOR.Genie.Shared.Models
{
    public class MemoryAlbumMediaItemState
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }
        public GenieMediaItemState GenieMediaItem { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string UploadedByUser { get; set; }
        public DateTimeOffset DateAdded { get; set; }
        public DateTimeOffset? DateLastViewed { get; set; }
        public bool IsNew { get; set; }
        public bool IsSelected { get; set; }
        public bool AskToReplayMedia { get; set; }
        public MediaStatusType MediaPlayerStatus { get; set; }
    }
}
