namespace SELDELOR.Genie.ApiClient.Models
{
    /// <summary>
    /// Error members shared by the Hub API responses. ErrorSeverity is absent (null) on success.
    /// </summary>
    public class ErrorBase
    {
        public string ErrorMessage { get; set; }
        public int? ErrorSeverity { get; set; }
    }
}
