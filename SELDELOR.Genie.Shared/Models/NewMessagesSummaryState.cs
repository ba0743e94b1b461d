/*
 * Per-sender summary of new messages, rebuilt by NewMessageSummaryHandler each time it is entered.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    public class NewMessagesSummaryState
    {
        public List<NewMessagesSummaryUserState> Users { get; set; } = new List<NewMessagesSummaryUserState>();
    }
}
