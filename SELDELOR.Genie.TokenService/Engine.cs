/*
 * Caches an access token fetched by posting client credentials to the configured API's "token"
 * endpoint, and hands it out through GetAccessToken. The constructor fetches the first token.
 * Later calls refresh it once it is missing or close to expiry. Failures are only logged and keep
 * the previous token and expiry, so callers can receive a stale token, or null if no fetch has
 * succeeded.
 */
using System;
using System.Text.Json;
using NLog;
using RestSharp;

namespace SELDELOR.Genie.TokenService
{
    public class Engine
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ApiTokenConfig _config;
        private string _accessToken;
        private DateTime _tokenExpiry;

        public Engine(ApiTokenConfig config)
        {
            _config = config;
            Logger.Trace("TokenService.Engine ctor. Start.");

            GenerateToken();

            Logger.Trace("TokenService.Engine ctor. End.");
        }

        public string GetAccessToken()
        {
            if (!IsValidToken())
            {
                GenerateToken();
            }

            return _accessToken;
        }

        private void GenerateToken()
        {
            Logger.Trace("GenerateToken()  Start.");

            // Notes whether a token existed before this call, used only to pick "refreshed" or
            // "initialized" in the log message.
            var tokenGenerated = !string.IsNullOrEmpty(_accessToken);

            try
            {
                using var restClient = new RestClient(_config.ApiBaseUrl);
                var request    = new RestRequest("token", Method.Post);
               
                var body = new Auth0Credentials
                {
                    client_id     = _config.ClientId,
                    client_secret = _config.ClientSecret,
                    audience      = _config.Audience,
                    grant_type    = "client_credentials"
                };

                request.AddJsonBody(body, "application/json");

                // Blocks on the async call. Exceptions from it arrive wrapped and land in the
                // catch below.
                var jsonResponse = restClient.ExecuteAsync(request).Result;
                
                if (!jsonResponse.IsSuccessful)
                {
                    Logger.Error("Failed to generate an access token:  " + jsonResponse.ErrorMessage);
                    // Leaves any earlier token and expiry untouched.
                    return;
                }
                
                var token = JsonSerializer.Deserialize<TokenModel>(jsonResponse.Content ?? string.Empty, new JsonSerializerOptions 
                { 
                    PropertyNameCaseInsensitive = false,
                    IncludeFields               = true
                });

                if (null != token)
                {
                    _accessToken = token.access_token;
                    var expiry   = DateTime.Now;
                    // expires_in holds seconds as text, so "3600" gives now plus one hour.
                    // Non-numeric text throws, and the catch below handles it.
                    expiry       = expiry.AddSeconds(int.Parse(token.expires_in));
                    var expiryText = expiry.ToString("yyyy-MM-dd HH:mm:ss");
                    // The round trip through text drops fractions of a second from the expiry.
                    _tokenExpiry = DateTime.Parse(expiryText);
                }

                Logger.Trace("GenerateToken()  End.");
                Logger.Info("GenerateToken() : Token " + (tokenGenerated ? "refreshed." : "initialized."));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception while generating an access token.");
            }
        }

        private bool IsValidToken()
        {
            try
            {
                if (!string.IsNullOrEmpty(_accessToken))
                {
                    // The token counts as valid only while at least ten minutes remain. With an
                    // expiry of 12:00, refreshing starts at 11:50.
                    return (_tokenExpiry.AddMinutes(-10) >= DateTime.Now);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception while validating an access token.");
            }

            return false;
        }
    }
}
