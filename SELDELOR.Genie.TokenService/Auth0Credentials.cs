namespace SELDELOR.Genie.TokenService
{
    /// <summary>
    /// Client-credentials body of the token request; the names are the wire names.
    /// </summary>
    public class Auth0Credentials
    {
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string audience { get; set; }
        public string grant_type { get; set; }
    }
}
