/*
 * The fields of a voice message: resident, user, message type, an optional thread, subject,
 * description, device info, the file's path and name, and its length.
 */
namespace SELDELOR.Genie.ApiClient.Models
{
    public class VoiceMessageParams
    {
        public int ResidentId { get; set; }
        public string UserId { get; set; }
        public int MessageTypeId { get; set; }
        public int? MessageThreadId { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string DeviceInfo { get; set; }
        public string FilePath { get; set; }
        public string VoiceFilename { get; set; }
        public int MessageLength { get; set; }
    }
}
