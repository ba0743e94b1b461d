/*
 * Declares the kiosk-level calls: getting a resident's activation info and requesting startup info
 * for a named machine.
 */
#nullable enable

using SELDELOR.Genie.ApiClient.Models;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public interface IGenieKioskClient
    {
        ResidentActivationModel GetActivationInfo(int residentId, int activationMethod, int maxMessagesPerUser);
        StartupInfoModel RequestMachineStartupInfo(string machineName, string genieDisplayVersion);
    }
}
