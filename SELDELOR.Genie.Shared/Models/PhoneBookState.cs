/*
 * Phone book contacts, rebuilt from PhoneBookUserIds whenever PhoneBookHandler is entered.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    public class PhoneBookState
    {
        public List<PhoneBookUserState> Users { get; set; } = new List<PhoneBookUserState>();
    }
}
