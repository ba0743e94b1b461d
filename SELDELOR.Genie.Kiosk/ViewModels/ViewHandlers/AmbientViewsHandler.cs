/*
 * Shows the ambient view when the kiosk is in Ambient mode, reusing it if it is already displayed.
 * Resident and Manager modes are handed to their own handlers, and any other mode throws.
 */
using System;
using System.Linq;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared.Models;
using Prism.Ioc;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels.ViewHandlers
{
    public class AmbientViewsHandler : GenieViewHandlerBase
    {
        public AmbientViewsHandler(
            IContainerProvider containerProvider, IRegionManager regionManager) : base(
            containerProvider, regionManager)
        {
        }

        public override void HandleView()
        {
            switch (DisplayState.Kiosk.Mode)
            {
                case KioskModeType.Ambient:
                    if (!RegionManager.Regions.ContainsRegionWithName("MainWindowContentRegion"))
                    {
                        // A missing main region is not treated as an error here; the call simply
                        // does nothing.
                        return;
                    }
                    var region = RegionManager.Regions["MainWindowContentRegion"];
                    if (region.ActiveViews.Any())
                    {
                        // Only the first active view is inspected, and its DataContext must
                        // implement IView for reuse to happen.
                        var frameworkElement = region.ActiveViews.First() as System.Windows.FrameworkElement;
                        IView existingView = frameworkElement?.DataContext as IView;
                        if (existingView != null && existingView.Name == AmbientViewModel.ViewName)
                        {
                            // Reactivating the ambient view already on screen avoids a new
                            // navigation to the same view name.
                            existingView.ReActivate();
                            return;
                        }
                        RegionManager.RequestNavigate("MainWindowContentRegion", AmbientViewModel.ViewName);
                        return;
                    }
                    RegionManager.RequestNavigate("MainWindowContentRegion", AmbientViewModel.ViewName);
                    break;
                case KioskModeType.Resident:
                    // A fresh handler with the same container and region manager does the resident
                    // work.
                    var residentHandler = new ResidentViewsHandler(this.Container, RegionManager);
                    residentHandler.HandleView();
                    break;
                case KioskModeType.Manager:
                    var aMgrHander = new ManagerViewsHandler(this.Container, RegionManager);
                    aMgrHander.HandleView();
                    break;
                default:
                    // This is reached for the Startup or GenieInfo modes, for example.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
