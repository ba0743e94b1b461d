/*
 * Fills the welcome view's resident name and its counts of new messages and new memory album items
 * from the current display state. Setting IsActive to true runs Activated, which copies these
 * values into bindable properties. ReActivate first re-reads the state from the main region and
 * then does the same. Deactivation changes nothing.
 */
using System;
using SELDELOR.Genie.Kiosk.Shared;
using Prism;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// Greets the resident whose key card is in, with the number of new messages and new memory
    /// album items waiting.
    /// </summary>
    public class ResidentWelcomeViewModel : ResidentViewModelBase, IView, IActiveAware
    {
        public const string ViewName = "ResidentWelcomeView";
        private string _residentName;
        private int _newMessageCount;
        private int _newAlbumItemCount;
        private bool _isActive;

        public ResidentWelcomeViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }

        public string ResidentName
        {
            get => _residentName;
            set => SetProperty(ref _residentName, value);
        }

        public int NewMessageCount
        {
            get => _newMessageCount;
            set => SetProperty(ref _newMessageCount, value);
        }

        public int NewAlbumItemCount
        {
            get => _newAlbumItemCount;
            set => SetProperty(ref _newAlbumItemCount, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Activated runs before _isActive is stored, so while it runs, IsActive and Active
                // still return the old value.
                if (value)
                    Activated();
                else
                    DeActivated();

                _isActive = value;
            }
        }

        /// <summary>
        /// Added handlers are discarded and the event is never raised, so IsActiveChanged
        /// subscribers are not notified.
        /// </summary>
        public event EventHandler IsActiveChanged
        {
            add { }
            remove { }
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        public void Activated()
        {
            // With no state or no resident yet, the earlier name and counts stay unchanged.
            if (DisplayState?.Resident == null)
                return;

            ResidentName = DisplayState.Resident.Name;
            // SetProperty raises a change notice only when the new count differs from the one
            // already held.
            NewMessageCount = GetNewMessageCount();
            NewAlbumItemCount = CountNewMemoryAlbumItems();
        }

        /// <summary>
        /// Unlike Activated alone, this first re-reads the main region's context, so a newer state
        /// replaces the one cached in the base class.
        /// </summary>
        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
        }
    }
}
