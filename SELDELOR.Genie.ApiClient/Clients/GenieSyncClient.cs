namespace SELDELOR.Genie.ApiClient.Clients
{
    using SELDELOR.Genie.ApiClient.Models;
    using RestSharp;
    using System.Text.Json;

    public class GenieSyncClient : BaseClient, IMediaSyncClient
    {
        private const string Resource = "GenieSync";

        public GenieSyncClient(string baseUrl, string accessToken) : base(baseUrl, accessToken)
        {
        }

        /// <summary>
        /// Get a kiosk's Status (GenieSync Settings)
        /// </summary>
        public KioskStatus GetKioskStatus(int kioskId)
        {
            var url = $"{Resource}/kiosk/{kioskId}/status";
            var request = new RestRequest(url);
            var response = Execute(request);

            return (response != null && response.Content != null) ? JsonSerializer.Deserialize<KioskStatus>(response.Content, GenieJsonSerializerOptions) : new KioskStatus { ErrorMessage = RequestErrorMessage(request), ErrorSeverity = 1 };
        }

        /// <summary>
        /// Get media URLs from S3 with signed keys for local S3 buckets
        /// </summary>
        public MediaBlobsModel GetMedia(int kioskId)
        {
            var url = $"{Resource}/kiosk/{kioskId}/media";
            var request = new RestRequest(url);
            var response = Execute(request);

            return (response != null && response.Content != null) ? JsonSerializer.Deserialize<MediaBlobsModel>(response.Content, GenieJsonSerializerOptions) : new MediaBlobsModel { ErrorMessage = RequestErrorMessage(request), ErrorSeverity = 1 };
        }

        public AssetBlobsModel GetAssets()
        {
            var url = $"{Resource}/assets";
            var request = new RestRequest(url);
            var response = Execute(request);

            return (response != null && response.Content != null) ? JsonSerializer.Deserialize<AssetBlobsModel>(response.Content, GenieJsonSerializerOptions) : new AssetBlobsModel { ErrorMessage = RequestErrorMessage(request), ErrorSeverity = 1 };
        }

        /// <summary>
        /// Triggers the reset of the kiosk's WaitingForReset = 1, LastMediaSyncDate and LastAssetSyncDate = 2008-01-01. AdministeringSite not checked.
        /// </summary>
        /// <returns>
        /// ErrorBase
        /// ErrorMessage is populated if an error occurred when trying to execute the request on the api/database side
        /// </returns>
        public ErrorBase ResetKioskStatus(int kioskId)
        {
            var url = $"{Resource}/kiosk/{kioskId}/reset";
            var request = new RestRequest(url);
            var response = Execute(request);

            return (response != null && response.Content != null) ? JsonSerializer.Deserialize<ErrorBase>(response.Content, GenieJsonSerializerOptions) : new ErrorBase { ErrorMessage = RequestErrorMessage(request), ErrorSeverity = 1 };
        }
    }
}
