/*
 * Asynchronous contract for recording a view of one media blob.
 */
using System.Threading.Tasks;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public interface IResidentPlaylistBlobsClient
    {
        Task LogViewAsync(int mediaBlobId);
    }
}
