/*
 * Resident messaging contract: fetch recent messages, mark one as opened, and upload a voice
 * message.
 */
#nullable enable

using SELDELOR.Genie.ApiClient.Models;

namespace SELDELOR.Genie.ApiClient.Clients
{
    public interface IMessagesClient
    {
        /// <summary>
        /// When the caller gives no count, last defaults to 5.
        /// </summary>
        MessagesModel GetByResident(int residentId, short last = 5);

        void MarkMessageOpened(int messageId);

        ErrorBase UploadVoice(VoiceMessageParams voiceMessage, bool skip = false);
    }
}
