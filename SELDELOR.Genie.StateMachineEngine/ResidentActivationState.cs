using System.Collections.Generic;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine
{
    /// <summary>
    /// What a resident's activation brings from the Hub, converted to display state.
    /// </summary>
    public class ResidentActivationState
    {
        public bool ResidentActivated { get; set; }
        public List<ResidentMessageState> Messages { get; set; }
        public List<ResidentUserState> Users { get; set; }
        public List<string> PhoneBookUserIds { get; set; }
        public MemoryAlbumCollectionState Playlists { get; set; }
    }
}
