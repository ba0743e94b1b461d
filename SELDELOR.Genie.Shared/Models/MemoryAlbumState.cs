/*
 * One memory album of the resident, with separate sort and carousel orders, a cover picture blob,
 * slide-show and has-new flags, selection, and its media items in a list that starts empty.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    public class MemoryAlbumState
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }
        public int CarouselOrder { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CoverPictureBlobName { get; set; }
        public bool IsSlideShow { get; set; }
        public bool HasNew { get; set; }
        public bool IsSelected { get; set; }
        public List<MemoryAlbumMediaItemState> AlbumMediaItems { get; set; } = new List<MemoryAlbumMediaItemState>();
    }
}
