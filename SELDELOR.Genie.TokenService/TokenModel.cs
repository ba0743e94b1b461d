namespace SELDELOR.Genie.TokenService
{
    /// <summary>
    /// Token response; expires_in is sent as a string of seconds.
    /// </summary>
    public class TokenModel
    {
        public string access_token { get; set; }
        public string expires_in { get; set; }
    }
}
