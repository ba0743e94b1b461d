/*
 * Builds the resident's phone book list and tracks the contact currently selected. Activated joins
 * each phone book entry with its resident user for nickname, picture and selection, and adds a
 * message count text. It then copies the selected contact's ResidentUserState into SelectedUser,
 * along with whether a message can be sent. PhoneBookUsers is a plain auto-property, so the new
 * list is announced explicitly at the end.
 */
using System;
using System.Linq;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using SELDELOR.Genie.Kiosk.Shared;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    public class PhoneBookUserList : System.Collections.ObjectModel.ObservableCollection<PhoneBookUser>
    {}

    public class PhoneBookUser
    {
        public string Id { get; set; }
        public string Picture { get; set; }
        public string Name { get; set; }
        public string MessageSummaryText { get; set; }
        public bool IsSelected { get; set; }
    }

	public class PhoneBookViewModel : ResidentViewModelBase, IView, IActiveAware
    {
        /// <summary>
        /// This value must match 1) the class object name
        /// and 2) the registered name of the views in app.xaml.cs
        /// </summary>
		public const string ViewName = "PhoneBookView";
        private bool _isActive;
        private ResidentUserState _selectedUserState;
        private string _messageSummaryText;
        private bool _canSendAMessage;
        private bool _userNotAvailable;

		public PhoneBookViewModel(IRegionManager regionManager):base(regionManager)
		{
		}

        /// <summary>
        /// Unavailable contacts get an empty text. Otherwise the number of message ids picks the
        /// wording: 0 gives "No messages", 1 gives "1 message" and 4 gives "4 messages".
        /// </summary>
        private static string GetMessagesText(PhoneBookUserState phoneBookUserState)
        {
            if (!phoneBookUserState.IsAvailable)
                return "";

            return phoneBookUserState.MessageIds.Count switch
            {
                0 => "No messages",
                1 => "1 message",
                _ => $"{phoneBookUserState.MessageIds.Count} messages"
            };
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (value)
                    Activated();
                else
                    DeActivated();
                _isActive = value;
            }
        }
        public event EventHandler IsActiveChanged
        {
            add { }
            remove { }
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        public void Activated()
        {
            PhoneBookUsers = new PhoneBookUserList();
            foreach (var phoneBookUserState in DisplayState.Resident.PhoneBook.Users)
            {
                // Phone book entries without a matching resident user are dropped from the list.
                var u = DisplayState.Resident.Users
                    .FirstOrDefault(ru => ru.Id == phoneBookUserState.UserId);
                if (u == null)
                    continue;
                PhoneBookUsers.Add(new PhoneBookUser()
                    {
                        Id = phoneBookUserState.UserId,
                        Name = u.NickName,
                        Picture = u.ImageUrl,
                        MessageSummaryText = GetMessagesText(phoneBookUserState),
                        IsSelected = u.IsSelected
                    });
            }

            // With no selected contact, SelectedUser, CanSendAMessage and UserNotAvailable keep
            // the values from the previous activation.
            var usr = PhoneBookUsers.FirstOrDefault(u => u.IsSelected);
            if (usr != null)
            {
                // First finds a match here because usr was built only from an entry that matched a
                // resident user with this Id.
                SelectedUser = DisplayState.Resident.Users
                    .First(u => u.Id == usr.Id);
                // A contact with no LastLogin value is treated as never having logged in: it
                // cannot be sent a message and is flagged as not available, and the two flags are
                // set as opposites here.
                CanSendAMessage = SelectedUser.LastLogin.HasValue;
                UserNotAvailable = !CanSendAMessage;
            }

            RaisePropertyChanged(nameof(PhoneBookUsers));
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
            // Nothing special
        }

        /// <summary>
        /// Each Activated replaces this list rather than changing it.
        /// </summary>
        public PhoneBookUserList PhoneBookUsers { get; set; }

        public ResidentUserState SelectedUser
        {
            get { return _selectedUserState; }
            set { SetProperty(ref _selectedUserState, value); }
        }

        public string MessageSummaryText
        {
            get { return _messageSummaryText; }
            set { SetProperty(ref _messageSummaryText , value); }
        }

        public bool CanSendAMessage
        {
            get { return _canSendAMessage; }
            set { SetProperty(ref _canSendAMessage, value); }
        }

        public bool UserNotAvailable
        {
            get { return _userNotAvailable; }
            set { SetProperty(ref _userNotAvailable, value); }
        }
	}
}
