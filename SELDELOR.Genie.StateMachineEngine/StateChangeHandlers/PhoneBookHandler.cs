/*
 * Rebuilds Resident.PhoneBook from PhoneBookUserIds on each entry, and keeps the cursor as the
 * IsSelected flag on Resident.Users, which SelectedContact maps back to a phone book entry.
 */
using System.Linq;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    /// <summary>
    /// The resident's contacts, one selected at a time. Next selects the next contact and leaves
    /// the phone book after the last; Go shows the selected contact's messages; lifting the
    /// handset starts a voice message to the selected contact.
    /// </summary>
    public class PhoneBookHandler : StateChangeHandlerBase
    {
        public PhoneBookHandler(IApiRequest apiRequest)
        {
            HandlerForState = DisplayStateType.PhoneBookState;
            ApiRequest = apiRequest;
        }

        /// <summary>
        /// Null when no user is selected or the selected user has no phone book entry; both lookups
        /// take the first match.
        /// </summary>
        private static PhoneBookUserState SelectedContact
        {
            get
            {
                var selectedUser = CurrentState.Resident.Users.FirstOrDefault(u => u.IsSelected);
                return CurrentState.Resident.PhoneBook.Users.FirstOrDefault(c => c.UserId == selectedUser?.Id);
            }
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            var resident = CurrentState.Resident;
            // One contact per id in PhoneBookUserIds order, duplicates included; MessageIds keep
            // the order of Messages, and a contact with no matching user is listed but not
            // available.
            resident.PhoneBook.Users = resident.PhoneBookUserIds
                .Select(id => new PhoneBookUserState
                {
                    UserId = id,
                    MessageIds = resident.Messages.Where(m => m.UserId == id).Select(m => m.Id).ToList(),
                    IsAvailable = resident.Users.Any(u => u.Id == id)
                }).ToList();
            // Entry always selects the first contact; with an empty phone book, null is passed.
            SetSelectedResidentUser(resident.PhoneBook.Users.FirstOrDefault()?.UserId);
            SetDisplayModeAndState(KioskModeType.Resident, DisplayStateType.PhoneBookState);
            return true;
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            var contacts = CurrentState.Resident.PhoneBook.Users;
            var selected = SelectedContact;
            switch (userActionType)
            {
                case UserActionType.Next:
                    // IndexOf on a null selection gives -1, so Next selects the first contact;
                    // from the last of 3 contacts, 2+1 = 3 reaches Count and returns to the
                    // welcome screen, as an empty list does at once.
                    var next = contacts.IndexOf(selected) + 1;
                    if (next >= contacts.Count)
                    {
                        return TransferControlToWelcome(HandlerForState);
                    }

                    SetSelectedResidentUser(contacts[next].UserId);
                    return true;
                case UserActionType.ListenButtonPressed:
                    // Go is refused when no contact is selected or the contact has no messages.
                    if (selected == null || !selected.MessageIds.Any())
                    {
                        return false;
                    }

                    // ToList makes a copy, so the viewer's list is separate from the contact's.
                    CurrentState.Resident.MessageViewer.OrderedMessageIds = selected.MessageIds.ToList();
                    CurrentState.Resident.MessageViewer.PreviousDisplayState = DisplayStateType.PhoneBookViewer;
                    return TransferControlToUserMessages(HandlerForState);
                case UserActionType.PhoneOffHook:
                    // Lifting the handset with no contact selected is accepted but records
                    // nothing.
                    if (selected == null)
                    {
                        return true;
                    }

                    // The recipient is set before the transfer, because SendMessageToUserHandler
                    // only resets IsSent and leaves UserId as it finds it.
                    CurrentState.Resident.SendMessageToUser.UserId = selected.UserId;
                    return new SendMessageToUserHandler().TransferFromHandler(HandlerForState);
                case UserActionType.PhoneOnHook:
                    return true;
                default:
                    return false;
            }
        }
    }
}
