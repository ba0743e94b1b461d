using System;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.Views;
using SELDELOR.Genie.Shared.Models;
using Prism.Ioc;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels.ViewHandlers
{
    /// <summary>
    /// Shows ResidentMainView and puts into its regions the header, the footer and the view of
    /// the resident display state.
    /// </summary>
    public class ResidentViewsHandler : GenieViewHandlerBase
    {
        public ResidentViewsHandler(IContainerProvider containerProvider, IRegionManager regionManager) : base(
            containerProvider, regionManager)
        {
        }

        /// <summary>
        /// The resident view of each state the state machine service sends in Resident mode; null
        /// for a state without one, which leaves the content as it is.
        /// </summary>
        private Type ContentViewForState()
        {
            if (DisplayState.Kiosk.IsDeActivating)
            {
                return typeof(DeactivationView);
            }

            switch (DisplayState.State)
            {
                case DisplayStateType.WelcomeState:
                    return typeof(ResidentWelcomeView);
                case DisplayStateType.NewMessagesState:
                    return typeof(NewMessageSummaryView);
                case DisplayStateType.UserMessageState:
                    return typeof(UserMessageView);
                case DisplayStateType.SendMessageToUserState:
                    return typeof(SendMessageToUserView);
                case DisplayStateType.PhoneBookState:
                    return typeof(PhoneBookView);
                case DisplayStateType.MemoryAlbumListState:
                    return typeof(MemoryAlbumsCarouselView);
                case DisplayStateType.MemoryAlbumItemState:
                    return typeof(MemoryAlbumMediaItemView);
                case DisplayStateType.TextState:
                    return typeof(StaticTextView);
                default:
                    return null;
            }
        }

        public override void HandleView()
        {
            if (DisplayState.Kiosk.Mode != KioskModeType.Resident)
            {
                return;
            }

            // The main view first: its regions exist while it is shown, and its activation sets
            // the resident's language for the views below.
            RegionManager.RequestNavigate("MainWindowContentRegion", "ResidentMainView");
            ActivateView("ResidentHeaderRegion", typeof(HeaderView));
            ActivateView("ResidentFooterRegion", typeof(FooterView));

            var contentView = ContentViewForState();
            if (contentView != null)
            {
                ActivateView("ResidentContentRegion", contentView);
            }
        }
    }
}
