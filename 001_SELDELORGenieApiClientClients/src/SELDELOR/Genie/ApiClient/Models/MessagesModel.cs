namespace SELDELOR.Genie.ApiClient.Models
{
    public class MessagesModel : ErrorBase
    {
    }
}
