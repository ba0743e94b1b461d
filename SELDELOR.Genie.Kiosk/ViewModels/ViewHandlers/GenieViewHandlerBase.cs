using System;
using System.Linq;
using System.Windows;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared.Models;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels.ViewHandlers
{
    /// <summary>
    /// Base of the handlers that put a kiosk mode's views into the regions. The display state is
    /// the one the view manager has just put into the main region's context.
    /// </summary>
    public abstract class GenieViewHandlerBase
    {
        protected GenieViewHandlerBase(IContainerProvider containerProvider, IRegionManager regionManager)
        {
            Container = containerProvider;
            RegionManager = regionManager;
        }

        protected IContainerProvider Container { get; }

        protected IRegionManager RegionManager { get; }

        protected IGenieDisplayState DisplayState =>
            RegionManager.Regions.ContainsRegionWithName("MainWindowContentRegion")
                ? RegionManager.Regions["MainWindowContentRegion"].Context as IGenieDisplayState
                : null;

        public abstract void HandleView();

        /// <summary>
        /// Shows the view in the region and brings it up to date with the new state. The region is
        /// in a view that holds it, which must be shown first; looking the region up registers it
        /// once that view is in the window.
        /// </summary>
        protected void ActivateView(string regionName, Type view)
        {
            if (!RegionManager.Regions.ContainsRegionWithName(regionName))
            {
                return;
            }

            var region = RegionManager.Regions[regionName];
            var existingView = region.Views.FirstOrDefault(v => v.GetType() == view);
            if (existingView == null)
            {
                existingView = Container.Resolve(view);
                // A view added this way gets its view model as a navigated view does.
                if (existingView is FrameworkElement { DataContext: null } element)
                {
                    ViewModelLocator.SetAutoWireViewModel(element, true);
                }

                region.Add(existingView);
            }

            region.Activate(existingView);
            ((existingView as FrameworkElement)?.DataContext as IView)?.ReActivate();
        }
    }
}
