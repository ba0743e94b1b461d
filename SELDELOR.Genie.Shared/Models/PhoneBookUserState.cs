/*
 * One contact: a user id, the ids of that user's messages, and whether the user is among the
 * resident's users.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    public class PhoneBookUserState
    {
        public string UserId { get; set; }
        public List<int> MessageIds { get; set; } = new List<int>();
        public bool IsAvailable { get; set; }
    }
}
