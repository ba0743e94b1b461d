/*
 * Reads a resident's picture as base64 text and posts activity log entries for a resident.
 */
using SELDELOR.Genie.ApiClient.Models;
using RestSharp;
using System.Text.Json;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public class ResidentsClient : BaseClient, IResidentsClient
    {
        private const string Resource = "residents";

        public ResidentsClient(string baseUrl, string accessToken) : base(baseUrl, accessToken)
        {
        }

        public string GetPictureBase64(int residentId, string size = "medium")
        {
            // For residentId 7 and the default size this is
            // "residents/7/picture/base64?size=medium".
            var endpoint = $"{Resource}/{residentId}/picture/base64?size={size}";
            var restRequest = new RestRequest(endpoint);

            var response = Execute(restRequest);

            // The body is parsed as a JSON string, which strips its surrounding quotes; an empty
            // body gives null rather than an error model.
            var pictureBase64 = response?.Content != null ? JsonSerializer.Deserialize<string>(response.Content, GenieJsonSerializerOptions) : null;

            return pictureBase64;
        }

        public void LogActivity(int residentId, int activityType, ResidentActivityData activityData)
        {
            var endpoint = $"{Resource}/{residentId}/log-activity/type/{activityType}";
            var request = new RestRequest(endpoint, Method.Post);
            request.AddBody(activityData);

            // The response is discarded; only exceptions thrown by Execute report a failed log
            // entry.
            Execute(request);
        }
    }
}
