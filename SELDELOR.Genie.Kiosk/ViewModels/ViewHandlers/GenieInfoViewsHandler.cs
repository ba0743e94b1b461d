/*
 * Maps the GenieInfo display states to named views in the main content region, reusing the shown
 * view when it already has the target name. Calls made in any other kiosk mode are ignored.
 */
using System.Linq;
using SELDELOR.Genie.Shared.Models;
using Prism.Ioc;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels.ViewHandlers
{
    using SELDELOR.Genie.Kiosk.Shared;

    public class GenieInfoViewsHandler : GenieViewHandlerBase
    {
        public GenieInfoViewsHandler(IContainerProvider containerProvider, IRegionManager regionManager) : base(
            containerProvider, regionManager)
        {
        }

        /// <summary>
        /// The main content region must already be registered, because it is looked up by name
        /// directly. Only the first active view is compared, using the name of its IView
        /// DataContext.
        /// </summary>
        private void SetView(string viewName)
        {
            var region = RegionManager.Regions["MainWindowContentRegion"];
            if (region.ActiveViews.Any())
            {
                var frameworkElement = region.ActiveViews.First() as System.Windows.FrameworkElement;
                IView existingView = frameworkElement?.DataContext as IView;
                if (existingView != null && existingView.Name == viewName)
                {
                    existingView.ReActivate();
                    return;
                }
            }

            // Reached when the region is empty, when the first view has no IView DataContext, or
            // when its name differs.
            RegionManager.RequestNavigate("MainWindowContentRegion", viewName);
        }

        public override void HandleView()
        {
            if (DisplayState.Kiosk.Mode != KioskModeType.GenieInfo)
            {
                return;
            }

            // Display states other than these four leave the views unchanged; there is no default
            // branch, so nothing throws.
            switch (DisplayState.State)
            {
                case DisplayStateType.GenieInfo:
                    SetView("GenieInfoView");
                    break;
                case DisplayStateType.GenieInfoCarousel:
                    SetView("GenieInfoManualCarouselView");
                    break;
                case DisplayStateType.GenieInfoMedia:
                    SetView("GenieInfoManualMediaItemView");
                    break;
                case DisplayStateType.PromoMedia:
                    SetView("PromotionalView");
                    break;
            }

        }
    }
}
