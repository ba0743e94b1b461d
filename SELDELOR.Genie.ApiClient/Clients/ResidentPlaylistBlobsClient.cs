/*
 * Logs a view of a media blob by sending GET residentplaylistblobs/log/{id} asynchronously; the
 * response is never checked, so failed logging goes unreported.
 */
using RestSharp;
using System.Threading.Tasks;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public class ResidentPlaylistBlobsClient : BaseClient, IResidentPlaylistBlobsClient
    {
        private const string Resource = "residentplaylistblobs";

        public ResidentPlaylistBlobsClient(string baseUrl, string accessToken) : base(baseUrl, accessToken)
        {
        }

        public async Task LogViewAsync(int mediaBlobId)
        {
            await ExecuteAsyncNoErrorChecking(new RestRequest($"{Resource}/log/{mediaBlobId}"));
        }
    }
}
