namespace SELDELOR.Genie.ApiClient.Clients
{
    using SELDELOR.Genie.ApiClient.Models;
    using RestSharp;
    using System;
    using System.Text.Json;

    /// <summary>
	/// Kiosks client for registered kiosk information
	/// </summary>
	public class KiosksClient : BaseClient, IKiosksClient
    {
        private const string Resource = "kiosks";

        public KiosksClient(string baseUrl, string accessToken) : base(baseUrl, accessToken)
        {
        }

        /// <summary>
        /// Get the kiosk's levels corresponding to its current media, asset and content settings
        /// </summary>
        public KioskUpdatesModel GetUpdateLevels(string machineName)
        {
            var url = $"kiosks/machine/{machineName}/updates";
            var request = new RestRequest(url);
            var response = Execute(request);

            return (response != null && response.Content != null) ? JsonSerializer.Deserialize<KioskUpdatesModel>(response.Content, GenieJsonSerializerOptions) : new KioskUpdatesModel { ErrorMessage = RequestErrorMessage(request), ErrorSeverity = 1 };
        }

        /// <summary>
        /// Update the Kiosk's MediaSyncDate value to now
        /// </summary>
        public string UpdateMediaSyncDate(int kioskId)
        {
            // Sent with RestRequest's default GET method.
            var url = $"{Resource}/{kioskId}/MediaSyncDate";
            string? result = null;

            // Returns null on success and the exception text on failure. Only exceptions count as
            // failure, because the response is not inspected.
            try {
                var request = new RestRequest(url);
                Execute(request);
            } catch (Exception ex) {
                result = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Put an update level for a particular kiosk, for which media or asset updates exist
        /// </summary>
        public void PutUpdateLevel(int kioskId, short level)
        {
            // The level goes into the path, so kiosk 7 at level 3 becomes
            // "kiosks/7/update-level/3". The response is discarded.
            var request = new RestRequest($"{Resource}/{kioskId}/update-level/{level}", Method.Put);
            Execute(request);
        }
    }
}
