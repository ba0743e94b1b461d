/*
 * Media sync contract keyed by kiosk id, covering status query and reset and media listing, plus
 * an asset listing that takes no kiosk.
 */
#nullable enable

using SELDELOR.Genie.ApiClient.Models;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public interface IMediaSyncClient
    {
        KioskStatus GetKioskStatus(int kioskId);

        MediaBlobsModel GetMedia(int kioskId);

        AssetBlobsModel GetAssets();

        ErrorBase ResetKioskStatus(int kioskId);
    }
}
