using System.Collections.Generic;
using SELDELOR.Genie.Shared.Models;


namespace SELDELOR.Genie.Kiosk.ViewModels
{
    /// <summary>
    /// Playlist summary with counts per category and the files that could not be found.
    /// </summary>
    class AmbientViewModelPlaylist
    {
        public int DefaultCount { get; set; }
        public int StandardCount { get; set; }
        public int AnnouncementCount { get; set; }

        public int MissingCount { get; set; }
        public string MissingFilesMsg { get; set; }

        public List<AmbientViewModelPlaylistItem> Playlist { get; set; }
    }

    /// <summary>
    /// Pairs a manifest entry with its media blob.
    /// </summary>
    class AmbientViewModelPlaylistItem
    {
        public AmbientPlaylistManifestItem ManifestItem { get; set; }
        public AmbientMediaBlob Blob { get; set; }
    }
}
