/*
 * Puts the startup view in the main content region, reactivating it if it is already the first
 * active view and navigating to it otherwise. The kiosk mode is not consulted.
 */
using System.Linq;
using SELDELOR.Genie.Kiosk.Shared;
using Prism.Ioc;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels.ViewHandlers
{
    public class StartupViewHandler : GenieViewHandlerBase
    {
        public StartupViewHandler(IContainerProvider containerProvider, IRegionManager regionManager)
            : base(containerProvider, regionManager)
        {
        }

        public override void HandleView()
        {
            if (!RegionManager.Regions.ContainsRegionWithName("MainWindowContentRegion"))
            {
                // If the main region is not registered yet, the call silently does nothing.
                return;
            }
            var region = RegionManager.Regions["MainWindowContentRegion"];
            if (region.ActiveViews.Any())
            {
                var frameworkElement = region.ActiveViews.First() as System.Windows.FrameworkElement;
                IView existingView = frameworkElement?.DataContext as IView;
                if (existingView != null && existingView.Name == "StartupView")
                {
                    existingView.ReActivate();
                    return;
                }
                // Another view is shown, so navigation is requested to switch to the startup view.
                RegionManager.RequestNavigate("MainWindowContentRegion", "StartupView");
                return;
            }
            RegionManager.RequestNavigate("MainWindowContentRegion", "StartupView");
        }
    }
}
