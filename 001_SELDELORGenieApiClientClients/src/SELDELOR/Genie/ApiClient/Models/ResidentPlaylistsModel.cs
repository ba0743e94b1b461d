namespace SELDELOR.Genie.ApiClient.Models
{
    public class ResidentPlaylistsModel : ErrorBase
    {
    }
}
