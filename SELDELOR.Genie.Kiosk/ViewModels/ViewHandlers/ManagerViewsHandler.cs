using System;
using SELDELOR.Genie.Kiosk.ManagerViewsModule.Views;
using SELDELOR.Genie.Shared.Models;
using Prism.Ioc;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels.ViewHandlers
{
    public class ManagerViewsHandler : GenieViewHandlerBase
    {
        public ManagerViewsHandler(IContainerProvider containerProvider, IRegionManager regionManager) : base(
            containerProvider, regionManager)
        {
        }

        /// <summary>
        /// The outer manager view is navigated to in the main region first, so that its region is
        /// there when the inner view is activated in it.
        /// </summary>
        private void SetManagerView(Type view)
        {
            RegionManager.RequestNavigate("MainWindowContentRegion", @"ManagerMainView");
            ActivateView("ManagerMainContentRegion", view);
        }

        public override void HandleView()
        {
            // Ambient and Resident modes are ignored here, while GenieInfo and Startup throw.
            switch (DisplayState.Kiosk.Mode)
            {
                case KioskModeType.Ambient:
                case KioskModeType.Resident:
                    return;
                case KioskModeType.Manager:
                    // Any other display state in Manager mode leaves the view unchanged.
                    if (DisplayState.State == DisplayStateType.ManagerView)
                    {
                        SetManagerView(typeof(ResidentSelectionView));
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
