/*
 * Routes each kiosk display state change to a view handler: ChangeState publishes the new state as
 * the main content region's context, picks a handler class from the kiosk mode, and asks it to
 * update the views. A fresh handler is built on every call and not kept, so no handler state
 * carries over between changes.
 */
using System;
using SELDELOR.Genie.Kiosk.ViewModels.ViewHandlers;
using SELDELOR.Genie.Shared.Models;
using Prism.Ioc;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels
{
    using NLog;

    public class GenieViewManager : IGenieViewManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IContainerProvider _containerProvider;
        private readonly IRegionManager _regionManager;

        public GenieViewManager(IContainerProvider containerProvider, IRegionManager regionManager)
        {
            _regionManager = regionManager;
            _containerProvider = containerProvider;
        }

        public void ChangeState(IGenieDisplayState nextState)
        {
            Logger.Debug($"Change display state: Mode={nextState.Kiosk.Mode}  State={nextState.State}");
            // Set current state in mainwindow region so that every other View/ViewModel can read it
            _regionManager.Regions["MainWindowContentRegion"].Context = nextState;

            GenieViewHandlerBase viewHandler;
            switch (nextState.Kiosk.Mode)
            {
                case KioskModeType.Startup:
                    viewHandler = new StartupViewHandler(_containerProvider, _regionManager);
                    break;
                // The guard means Ambient mode only maps here for the Ambient display state. For
                // example, Mode=Ambient with State=GenieInfo matches no case and reaches the
                // default, which throws.
                case KioskModeType.Ambient when nextState.State == DisplayStateType.Ambient:
                    viewHandler = new AmbientViewsHandler(_containerProvider, _regionManager);
                    break;
                case KioskModeType.GenieInfo:
                    viewHandler = new GenieInfoViewsHandler(_containerProvider, _regionManager);
                    break;
                case KioskModeType.Resident:
                    viewHandler = new ResidentViewsHandler(_containerProvider, _regionManager);
                    break;
                case KioskModeType.Manager:
                    viewHandler = new ManagerViewsHandler(_containerProvider, _regionManager);
                    break;
                default:
                    Logger.Error($"ChangeState(): Unhandled state change. Kiosk mode {nextState.Kiosk.Mode} is unknown.");
                    throw new ArgumentOutOfRangeException(nameof(nextState), @"ChangeState()");
            }

            Logger.Debug("Handle the view change...");
            // Set View accordingly
            viewHandler.HandleView();
        }
    }
}
