/*
 * A message as the API models carry it: its id, an optional thread id, creation time, subject,
 * description and text. It also holds the user's id, nickname, username and picture paths, whether
 * it has been opened, and its attached message blobs.
 */
using System;
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class Message
    {
        public int Id { get; set; }
        public int? MessageThreadId { get; set; }
        public DateTimeOffset CreateDate { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Text { get; set; }
        public string UserId { get; set; }
        public string UserNickname { get; set; }
        public string UserPicture { get; set; }
        public string UserPictureLarge { get; set; }
        public string Username { get; set; }
        public bool IsOpened { get; set; }
        public List<MessageBlob> MessageBlobs { get; set; }
    }
}
