/*
 * Wraps the kiosk's calls to a remote API behind one facade. Each method builds a new typed client
 * from the base URL given at construction and an access token read from the token engine at that
 * moment, then forwards its arguments. The token engine is built once in the constructor, so token
 * settings stay fixed for the life of the instance. No exceptions are caught here, and voice
 * upload also turns a reported error into an exception.
 */
using System;
using System.Threading.Tasks;
using SELDELOR.Genie.ApiClient.Clients;
using SELDELOR.Genie.ApiClient.Models;
using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.TokenService;
using NLog;

namespace SELDELOR.Genie.ApiRequestService
{
    public class ApiRequest : IApiRequest
    {
        private readonly string _apiBaseUrl;
        private readonly Engine _tokenEngine;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public ApiRequest(string apiBaseUrl, ApiTokenConfigDTO config)
        {
            _apiBaseUrl = apiBaseUrl;
            Logger.Trace($"ApiRequest ctor. Start. ApiBaseUrl={_apiBaseUrl}");
            // The engine receives the config's own ApiBaseUrl, which is separate from the
            // apiBaseUrl used for the data clients. A null config fails here, after the start
            // trace has been written.
            _tokenEngine = new Engine(new ApiTokenConfig
                                      {
                                          ApiBaseUrl = config.ApiBaseUrl,
                                          ClientId = config.ClientId,
                                          ClientSecret = config.ClientSecret,
                                          Audience = config.Audience
                                      });
            Logger.Trace("ApiRequest ctor. End.");
        }

        /// <summary>
        /// Read every time a client is created, so each call asks the engine for a token, and any
        /// reuse between calls is left to the engine.
        /// </summary>
        private string AccessToken => _tokenEngine.GetAccessToken();

        public StartupInfoModel StartupInfo(string machineName, string displayVersion)
        {
            IGenieKioskClient client = new GenieKioskClient(_apiBaseUrl, AccessToken);
            return client.RequestMachineStartupInfo(machineName, displayVersion);
        }

        public ResidentActivationModel GetResidentActivationInfo(int residentId, int activationMethod,
                                                                 int maxMessagesPerUser)
        {
            IGenieKioskClient genieClient = new GenieKioskClient(_apiBaseUrl, AccessToken);
            return genieClient.GetActivationInfo(residentId, activationMethod, maxMessagesPerUser);
        }

        public async Task MarkMediaAsViewedAsync(int mediaItemId)
        {
            IResidentPlaylistBlobsClient client = new ResidentPlaylistBlobsClient(_apiBaseUrl, AccessToken);
            await client.LogViewAsync(mediaItemId);
        }

        public void MarkMessageAsOpened(int messageId)
        {
            Logger.Trace($"MarkMessageAsOpened(messageId={messageId})");
            IMessagesClient client = new MessagesClient(_apiBaseUrl, AccessToken);
            client.MarkMessageOpened(messageId);
        }

        public void UploadVoiceMessageFile(VoiceMessageParams vmUploadParams)
        {
            Logger.Trace($"UploadVoiceMessageFile for residentId {vmUploadParams.ResidentId})");
            IMessagesClient client = new MessagesClient(_apiBaseUrl, AccessToken);
            // A null result, or a severity of zero or below, counts as success and returns
            // normally.
            var result = client.UploadVoice(vmUploadParams, false);

            // A positive severity is turned into an exception, so a failed upload is not taken as
            // sent.
            if (result?.ErrorSeverity > 0)
            {
                throw new ApplicationException(result.ErrorMessage);
            }
        }

        public void LogResidentActivity(int residentId, ActivityType activityType,
                                        ResidentActivityData activityData = null)
        {
            ResidentsClient residentClient = new ResidentsClient(_apiBaseUrl, AccessToken);
            // The API's activity ids are the enum's values shifted by one, so an enum value of 0
            // is sent as id 1.
            int activityId = (int)activityType + 1;
            residentClient.LogActivity(residentId, activityId, activityData);
        }
    }
}
