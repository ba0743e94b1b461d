using SELDELOR.Genie.Kiosk.ManagerViewsModule.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace SELDELOR.Genie.Kiosk.ManagerViewsModule
{
    /// <summary>
    /// The kiosk manager's views: ManagerMainView, navigated to by name, holds the region where
    /// the manager's handler puts ResidentSelectionView.
    /// </summary>
    public class ManagerViews : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<ManagerMainView>("ManagerMainView");
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
