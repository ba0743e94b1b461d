/*
 * Kiosk upkeep contract: update levels are read by machine name, but written and media-synced by
 * kiosk id.
 */
#nullable enable

using SELDELOR.Genie.ApiClient.Models;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public interface IKiosksClient
    {
        string UpdateMediaSyncDate(int kioskId);

        KioskUpdatesModel GetUpdateLevels(string machineName);

        void PutUpdateLevel(int kioskId, short updateLevel);
    }
}
