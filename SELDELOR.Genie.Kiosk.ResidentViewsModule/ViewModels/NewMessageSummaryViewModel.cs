/*
 * Lists the resident's contacts who have new messages. Each entry of the display state's
 * new-message summary is paired with the matching resident user to get a nickname and picture.
 * Activated rebuilds the list on each activation and then raises change notification by hand,
 * since UsersWithNewMessages is a plain auto-property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Commands;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    public class NewMessageUserList : System.Collections.ObjectModel.ObservableCollection<NewMessageUser>
    {}

    /// <summary>
    /// One row of the summary: the sender's picture and nickname, the icons taken from the summary,
    /// and how many new messages are waiting.
    /// </summary>
    public class NewMessageUser
    {
        public string Picture { get; set; }
        public List<string> Icons { get; set; }
        public string Name { get; set; }
        public int NumberMessages { get; set; }
    }

   
	public class NewMessageSummaryViewModel : ResidentViewModelBase, IView, IActiveAware
	{
        /// <summary>
        /// This value must match 1) the class object name
        /// and 2) the registered name of the views in app.xaml.cs
        /// </summary>
		public const string ViewName = "NewMessageSummaryView";
        private bool _isActive;

		public NewMessageSummaryViewModel(IRegionManager regionManager):base(regionManager)
		{
		}

        public NewMessageUserList UsersWithNewMessages { get; set;}

        public string Name => ViewName;
        public bool Active => IsActive;

        public void Activated()
        {
            UsersWithNewMessages = new NewMessageUserList();

            foreach (var newMessageUserState in DisplayState.Resident.NewMessagesSummary.Users)
            {
                // Summary entries whose UserId has no matching resident user are skipped, so the
                // list can be shorter than the summary.
                var ru = DisplayState.Resident.Users.FirstOrDefault(u => u.Id == newMessageUserState.UserId);
                if (ru == null)
                    continue;
                UsersWithNewMessages.Add(new NewMessageUser()
                {
                    Name = ru.NickName,
                    NumberMessages = newMessageUserState.NewMessageCount,
                    Icons = newMessageUserState.Icons,
                    Picture = ru.ImageUrl
                });
            }

            // Assigning the auto-property above raises nothing, so without this call a bound view
            // would keep showing the old list.
            RaisePropertyChanged(nameof(UsersWithNewMessages));
        }

        public void DeActivated()
        {
            // nothing special to do
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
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
    }

}
