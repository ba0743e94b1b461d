/*
 * Contract that returns a resident's playlists model, looked up by resident id.
 */
#nullable enable

using SELDELOR.Genie.ApiClient.Models;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public interface IResidentPlaylistsClient
    {
        ResidentPlaylistsModel Get(int residentId);
    }
}
