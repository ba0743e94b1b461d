/*
 * One message in the resident's list, sent by the user given in UserId, with status, content type,
 * text fields, an optional voice recording and attached media. PhoneBookHandler collects a
 * contact's message ids by matching UserId, so it has to equal the sender's ResidentUserState.Id
 * and phone book id.
 */
using System;
using SELDELOR.Genie.Shared;

namespace SELDELOR.Genie.Shared.Models
{
    public class ResidentMessageState
    {
        public int Id { get; set; }
        public int? MessageThreadId { get; set; }
        public ResidentMediaContentType MessageContent { get; set; }
        public ResidentMessageStatusType MessageStatus { get; set; }
        public DateTimeOffset CreateDate { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Text { get; set; }
        public string UserId { get; set; }
        public string UserNickname { get; set; }
        public string UserPicture { get; set; }
        public string UserPictureLarge { get; set; }
        public string Username { get; set; }
        public string VoiceBlobName { get; set; }
        public int? VoiceDuration { get; set; }
        public ResidentMessageMediaState MessageMedia { get; set; }
    }
}
