/*
 * Resident main view model, activated through Prism navigation rather than IActiveAware.
 * Navigating to it refreshes the display state, copies the kiosk's impersonation and handset-down
 * flags, switches the resident language and then marks the view active. Navigating away
 * deactivates it.
 */
using SELDELOR.Genie.Shared.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using SELDELOR.Genie.Kiosk.Shared;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
	public class ResidentMainViewModel : ResidentViewModelBase, IView, INavigationAware
    {
        /// <summary>
        /// This value must match 1) the class object name
        /// and 2) the registered name of the views in app.xaml.cs
        /// </summary>
		public const string ViewName = "ResidentMainView";

		public ResidentMainViewModel(IRegionManager regionManager):base(regionManager)
		{
		}

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            RefreshDisplayState();
            Activated();
            // IsActive becomes true only after Activated, so code running during activation still
            // sees false.
            IsActive = true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            DeActivated();
            IsActive = false;
        }


        public void Activated()
        {
            var kiosk = DisplayState.Kiosk;
            // A missing Kiosk entry in the display state sets both flags to false instead of
            // failing.
            IsImpersonating = kiosk != null && kiosk.IsImpersonating;
            RequestHandsetDown = kiosk != null && kiosk.RequestHandsetDown;
            // The resident views' texts and flow direction follow the resident's language.
            SetResidentViewLanguage();
        }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Returning true makes Prism reuse this existing instance for every navigation to the
        /// view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        public void DeActivated()
        {
            DeActivateResidentView();
        }

        
        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }
    }
}
