/*
 * Carries the four values that ApiRequest copies into the token engine's configuration.
 */
namespace SELDELOR.Genie.ApiRequestService
{
    public class ApiTokenConfigDTO
    {
        public string ApiBaseUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Audience { get; set; }
    }
}
