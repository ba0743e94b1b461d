/*
 * Contract that returns the users model linked to a resident id.
 */
#nullable enable

using SELDELOR.Genie.ApiClient.Models;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public interface IUsersClient
    {
        ResidentUsersModel GetForResident(int residentId);
    }
}
