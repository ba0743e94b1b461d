/*
 * Wraps the resident's memory albums in a list that starts empty.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    public class MemoryAlbumCollectionState
    {
        public List<MemoryAlbumState> MemoryAlbums { get; set; } = new List<MemoryAlbumState>();
    }
}
