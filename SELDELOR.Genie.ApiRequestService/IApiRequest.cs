/*
 * Contract for the kiosk's API calls: startup info, resident activation info, marking messages
 * opened and media viewed, voice message upload, and activity logging. Only media marking returns
 * a Task.
 */
using System.Threading.Tasks;
using SELDELOR.Genie.ApiClient.Models;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.ApiRequestService
{
    public interface IApiRequest
    {
        void MarkMessageAsOpened(int messageId);
        Task MarkMediaAsViewedAsync(int mediaItemId);
        StartupInfoModel StartupInfo(string machineName, string displayVersion);
        void UploadVoiceMessageFile(VoiceMessageParams vmUploadParams);
        /// <summary>
        /// Activity data is optional. ApiRequest turns the enum into a numeric id before sending.
        /// </summary>
        void LogResidentActivity(int residentId, ActivityType activityType,
                                 ResidentActivityData activityData = null);
        ResidentActivationModel GetResidentActivationInfo(int residentId, int activationMethod,
                                                          int maxMessagesPerUser);
    }
}
