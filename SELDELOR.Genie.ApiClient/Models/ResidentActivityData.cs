/*
 * Holds only a resident deactivation method, as a single string.
 */
namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentActivityData
    {
        public string DeactivationMethod { get; set; }
    }
}
