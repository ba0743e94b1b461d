/*
 * Reads the Hub API settings from the application configuration once per instance, asks the Hub
 * for this machine's startup info, and wraps the resulting kiosk state in a StateEngineClient that
 * shares the same ApiRequest. Errors from the startup request are caught and become a bare
 * KioskState carrying the message, and the client is built anyway.
 */
using System;
using System.Configuration;
using System.Net;
using SELDELOR.Genie.ApiClient.Models;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;
using NLog;

namespace SELDELOR.Genie.StateMachineEngine
{
    /// <summary>
    /// Builds the state engine client for this kiosk from the Hub's startup information. One
    /// ApiRequest serves the process.
    /// </summary>
    public class Bootstrapper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IApiRequest _apiRequest;

        /// <summary>
        /// AppSettings gives null for a missing key, and such nulls are passed on to ApiRequest
        /// unchanged.
        /// </summary>
        public Bootstrapper()
        {
            var apiBaseUrl = ConfigurationManager.AppSettings["ApiBaseUrl"];
            _apiRequest = new ApiRequest(apiBaseUrl, new ApiTokenConfigDTO
            {
                ApiBaseUrl = apiBaseUrl,
                ClientId = ConfigurationManager.AppSettings["ClientId"],
                ClientSecret = ConfigurationManager.AppSettings["ClientSecret"],
                Audience = ConfigurationManager.AppSettings["Audience"]
            });
        }

        /// <summary>
        /// Always returns a client; when the kiosk could not be set up, its Kiosk.StartupErrorMessage
        /// says why.
        /// </summary>
        public StateEngineClient CreateStateMachineEngineClient(string displayVersion, EventHandler bootstrapEventHandler)
        {
            var machineName = ConfigurationManager.AppSettings["MachineName"];
            // An empty or missing MachineName setting falls back to the DNS host name of
            // localhost.
            if (string.IsNullOrEmpty(machineName)) machineName = Dns.GetHostEntry("localhost").HostName;

            KioskState kiosk;
            try
            {
                var startupInfo = _apiRequest.StartupInfo(machineName, displayVersion);
                // A kiosk is accepted only when there is no error message and Kiosk is present;
                // otherwise the Hub's message is kept, or a default naming the machine when the
                // Hub gave none.
                kiosk = string.IsNullOrEmpty(startupInfo.ErrorMessage) && startupInfo.Kiosk != null
                    ? startupInfo.Kiosk
                    : new KioskState { MachineName = machineName, StartupErrorMessage = startupInfo.ErrorMessage ?? $"No kiosk is registered for machine {machineName}." };
            }
            catch (GenieInternetConnectionException ex)
            {
                // Only connection failures mark the kiosk offline; the other exceptions below keep
                // just their message.
                kiosk = new KioskState { MachineName = machineName, IsOffline = true, StartupErrorMessage = ex.BaseExceptionMessage };
            }
            catch (Exception ex)
            {
                kiosk = new KioskState { MachineName = machineName, StartupErrorMessage = ex.Message };
            }

            if (!string.IsNullOrEmpty(kiosk.StartupErrorMessage)) Logger.Error($"Kiosk startup failed: {kiosk.StartupErrorMessage}");
            return new StateEngineClient(_apiRequest, kiosk, bootstrapEventHandler);
        }
    }
}
