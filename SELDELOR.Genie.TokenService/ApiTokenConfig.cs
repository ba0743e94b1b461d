/*
 * Settings that a token engine is built from: the Hub base URL and the client credentials.
 */
namespace SELDELOR.Genie.TokenService
{
    public class ApiTokenConfig
    {
        public string ApiBaseUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Audience { get; set; }
    }
}
