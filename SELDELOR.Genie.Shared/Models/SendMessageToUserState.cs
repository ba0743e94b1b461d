/*
 * Voice message target; SendMessageToUserHandler clears IsSent on each entry.
 */
namespace SELDELOR.Genie.Shared.Models
{
    public class SendMessageToUserState
    {
        public bool IsSent { get; set; }
        public string UserId { get; set; }
    }
}
