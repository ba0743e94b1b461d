/*
 * Request status values, where Offline is set to zero and so is the enum's default value.
 */
namespace SELDELOR.Genie.ApiClient.Models
{
    public enum RequestStatusType
    {
        Offline = 0,
        Other = 1        
    }
}
