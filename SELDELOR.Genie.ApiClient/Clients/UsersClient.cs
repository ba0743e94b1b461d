/*
 * Fetches the users for a resident from users/resident/{id}.
 */
using SELDELOR.Genie.ApiClient.Models;
using RestSharp;
using System.Text.Json;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public class UsersClient : BaseClient, IUsersClient
    {
        private const string Resource = "users";

        public UsersClient(string baseUrl, string accessToken) : base(baseUrl, accessToken)
        {
        }

        public ResidentUsersModel GetForResident(int residentId)
        {
            var restRequest = new RestRequest($"{Resource}/resident/{residentId}");

            var response = Execute(restRequest);

            // An empty body becomes a ResidentUsersModel holding the generic request error and
            // severity 1; otherwise the body is deserialized with the shared options.
            var result = response.Content == null
                ? new ResidentUsersModel
                {
                    ErrorMessage = RequestErrorMessage(restRequest),
                    ErrorSeverity = 1
                }
                : JsonSerializer.Deserialize<ResidentUsersModel>(response.Content, GenieJsonSerializerOptions);

            return result;
        }
    }
}
