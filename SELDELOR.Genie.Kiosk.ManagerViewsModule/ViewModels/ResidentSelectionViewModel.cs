using System;
using System.Collections.Generic;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ManagerViewsModule.ViewModels
{
    /// <summary>
    /// The kiosk's residents for the manager, with the one the panel's buttons have selected
    /// marked; the manager acts for that resident.
    /// </summary>
    public class ResidentSelectionViewModel : GenieViewModelBase, IView, IActiveAware
    {
        public const string ViewName = "ResidentSelectionView";

        private List<KioskResidentProfileState> _residents;
        private bool _isActive;

        public ResidentSelectionViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }

        public List<KioskResidentProfileState> Residents
        {
            get => _residents;
            set => SetProperty(ref _residents, value);
        }

        public string Name => ViewName;

        public bool Active => IsActive;

        /// <summary>
        /// Setting it runs the activation or deactivation before the value is stored.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value) Activated();
                else DeActivated();
                _isActive = value;
            }
        }

        public event EventHandler IsActiveChanged;

        public void Activated()
        {
            if (DisplayState == null) { return; }

            // A new list, so the view shows the selection of this state.
            Residents = new List<KioskResidentProfileState>(DisplayState.Kiosk.ResidentProfiles);
        }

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
