/*
 * Shows the sender and subject of the message that the message viewer has selected, found by id
 * among the resident's messages in the display state. Activating fills these values and puts
 * MediaItemViewPortView into ResidentMediaViewerRegion. Deactivating takes the viewport out of
 * that region again.
 */
using System;
using System.Linq;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.Views;
using SELDELOR.Genie.Kiosk.Shared;
using Prism;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// The message viewer: who sent the selected message and its subject; the message itself is
    /// shown and played by the media viewport in the view's region.
    /// </summary>
    public class UserMessageViewModel : ResidentViewModelBase, IView, IActiveAware
    {
        public const string ViewName = "UserMessageView";
        private string _senderName;
        private string _subject;
        private bool _isActive;

        public UserMessageViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }

        public string SenderName
        {
            get => _senderName;
            set => SetProperty(ref _senderName, value);
        }

        public string Subject
        {
            get => _subject;
            set => SetProperty(ref _subject, value);
        }

        public bool IsActive
        {
            get => _isActive;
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
            // With no state or no resident, the null-conditional operators make the whole lookup
            // null. A selected id that matches no message also gives null. Either way the method
            // returns early, and the previous sender and subject stay shown.
            var message = DisplayState?.Resident?.Messages.FirstOrDefault(m => m.Id == DisplayState.Resident.MessageViewer.SelectedMessageId);
            if (message == null)
                return;

            // The nickname is used unless it is null or empty. For example, an empty nickname with
            // username U shows U.
            SenderName = string.IsNullOrEmpty(message.UserNickname) ? message.Username : message.UserNickname;
            Subject = message.Subject;
            ActivateMediaViewPortView("ResidentMediaViewerRegion", typeof(MediaItemViewPortView));
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
            // This runs even when Activated returned before adding the viewport, so the region is
            // always asked to remove it.
            DeActivateMediaViewPortView("ResidentMediaViewerRegion");
        }
    }
}
