/*
 * Base class for the typed API clients. Each subclass builds a RestRequest for its resource and
 * passes it to Execute. Execute adds a bearer token, blocks until the call finishes and turns some
 * failures into exceptions. The subclass then deserializes the content with the shared JSON
 * options. ExecuteAsyncNoErrorChecking sends the same authorized request but awaits it and never
 * inspects the response.
 */
using SELDELOR.Genie.ApiClient.Models;
using RestSharp;
using System;
using System.Net;
using System.Security;
using System.Text.Json;
using System.Threading.Tasks;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public class BaseClient
    {
        private readonly string _accessToken;
        private readonly RestClient _client;

        /// <summary>
        /// Every derived client passes these options to its Deserialize calls; each instance builds
        /// its own copy.
        /// </summary>
        protected readonly JsonSerializerOptions GenieJsonSerializerOptions = new JsonSerializerOptions
        {
            // case insensitive
            PropertyNameCaseInsensitive = true,

            // expose fields by default.
            IncludeFields = true
        };

        protected BaseClient(string baseUrl, string accessToken)
        {
            _accessToken = accessToken;
            _client = new RestClient(baseUrl);
        }

        protected static string RequestErrorMessage(RestRequest restRequest) => $"Unexpected error while executing SELDELOR Hub API request. URL:{restRequest.Resource}";

        protected RestResponse Execute(RestRequest request)
        {
            request.AddHeader("Authorization", $"Bearer {_accessToken}");
            var task = _client.ExecuteAsync(request);
            // Waiting on the task makes Execute synchronous; an exception raised inside the task
            // would surface wrapped in an AggregateException.
            task.Wait();
            var response = task.Result;

            HandleErrorInResponse(request.Resource, response);

            return response;
        }

        protected async Task ExecuteAsyncNoErrorChecking(RestRequest request)
        {
            request.AddHeader("Authorization", $"Bearer {_accessToken}");
            await _client.ExecuteAsync(request);
        }

        private static void HandleErrorInResponse(string url, RestResponseBase response)
        {
            // Throws only when the status is not OK and RestSharp recorded an exception. A non-OK
            // status with no ErrorException returns normally, which is why MarkMessageOpened also
            // checks IsSuccessful itself.
            if (response.StatusCode == HttpStatusCode.OK || response.ErrorException == null) return;

            // Checked before the status codes, so a host lookup or unreachable-host failure is
            // reported as offline whatever status is set.
            if (ExceptionDueToNoInternet(response.ErrorException))
            {
                throw new GenieInternetConnectionException(response.ErrorException.GetBaseException().Message, RequestStatusType.Offline);
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new SecurityException($"Security Exception while requesting this resource:{url}. Response error message:{response.ErrorMessage}", response.ErrorException);
            }

            // this is the last: Unless other specific exception type to throw, throw a general exception with all the message
            throw new ApplicationException($"Exception detected while requesting resource:{url}.", response.ErrorException);
        }

        private static bool ExceptionDueToNoInternet(Exception e)
        {
            // Only the innermost exception's message text is compared, against three fixed
            // prefixes.
            var baseException = e.GetBaseException();

            return baseException.Message.StartsWith("The remote name could not be resolved") || baseException.Message.StartsWith("No such host is known") || baseException.Message.StartsWith("A socket operation was attempted to an unreachable host");
        }
    }
}
