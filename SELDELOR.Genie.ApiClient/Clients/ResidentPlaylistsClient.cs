/*
 * Fetches a resident's playlists from ResidentPlaylists/resident/{id} and deserializes them into a
 * ResidentPlaylistsModel.
 */
using SELDELOR.Genie.ApiClient.Models;
using RestSharp;
using System.Text.Json;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public class ResidentPlaylistsClient : BaseClient, IResidentPlaylistsClient
    {
        private const string Resource = "ResidentPlaylists";

        public ResidentPlaylistsClient(string baseUrl, string accessToken) : base(baseUrl, accessToken)
        {
        }

        public ResidentPlaylistsModel Get(int residentId)
        {
            var restRequest = new RestRequest($"{Resource}/resident/{residentId}");

            var response = Execute(restRequest);

            // An empty body yields a model carrying the generic request error and severity 1
            // rather than null, so callers check ErrorMessage; exceptions from Execute still
            // propagate.
            var residentPlaylists = response?.Content == null
                ? new ResidentPlaylistsModel
                {
                    ErrorMessage = RequestErrorMessage(restRequest),
                    ErrorSeverity = 1
                }
                : JsonSerializer.Deserialize<ResidentPlaylistsModel>(response.Content, GenieJsonSerializerOptions);

            return residentPlaylists;
        }
    }
}
