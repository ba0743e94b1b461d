namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentUsersModel : ErrorBase
    {
    }
}
