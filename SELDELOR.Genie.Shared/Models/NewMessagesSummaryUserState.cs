/*
 * One sender's new-message count, with Icons holding each message's content type name, one entry
 * per message.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    public class NewMessagesSummaryUserState
    {
        public string UserId { get; set; }
        public int NewMessageCount { get; set; }
        public List<string> Icons { get; set; } = new List<string>();
    }
}
