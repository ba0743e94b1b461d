/*
 * A list of resident playlists, plus ErrorBase's error members.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentPlaylistsModel : ErrorBase
    {
        public List<ResidentPlaylistModel> Playlists { get; set; }
    }
}
