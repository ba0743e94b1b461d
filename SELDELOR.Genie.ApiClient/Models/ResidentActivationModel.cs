/*
 * Whether the resident was activated, with the resident's messages, users, playlists and phone
 * book user ids, plus error members.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentActivationModel : ErrorBase
    {
        public bool ResidentActivated { get; set; }
        public List<Message> Messages { get; set; }
        public List<ResidentUser> Users { get; set; }
        public List<ResidentPlaylistModel> Playlists { get; set; }
        public List<string> PhoneBookUserIds { get; set; }
    }
}
