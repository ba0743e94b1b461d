/*
 * Picks which header variant the resident kiosk shows and stores it in HeaderViewContent as an
 * integer cast from HeaderViewModelTypes. ChooseHeader runs on each activation. It reads the key
 * slot status and the current display state, and for some states also the handler the state was
 * transferred from. ReActivate refreshes DisplayState before choosing.
 */
using System;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    public class HeaderViewModel : ResidentViewModelBase, IView, IActiveAware
    {
        public const string ViewName = "HeaderView";
        private int _headerViewContent = 0;
        private bool _isActive;
        

        public HeaderViewModel(IRegionManager regionManager) : base(regionManager)
        {

        }
        
        public int HeaderViewContent
        {
            get { return _headerViewContent; }
            set { SetProperty(ref _headerViewContent, value); }
        }
        private void ChooseHeader()
        {
            // Resetting to HeaderView0 first means every early return and the Dormant case end on
            // HeaderView0, unlike the footer, which keeps its old value when dormant.
            HeaderViewContent = (int)HeaderViewModelTypes.HeaderView0;
            // Without a key card in the slot the default header is shown; the state switch
            // chooses it during a session.
            if (DisplayState.KeySlotStatus != KeySlotStatusType.Inserted)
            {
                HeaderViewContent = (int)HeaderViewModelTypes.HeaderView2;
                return;
            }

            // This state is handled before the switch and checks the viewer index against
            // TextTypes; an index outside the list leaves HeaderView0, so index 3 with three text
            // types gives HeaderView0. Otherwise the text type's HeaderType picks HeaderView3 for
            // Phonebook, HeaderView4 for MemoryAlbums and HeaderView2 for anything else.
            if (DisplayState.State == DisplayStateType.UserStatusTextViewer)
            {
                int currentIndex = DisplayState.Resident.StaticTextViewer.CurrentIndex;
                if (currentIndex < 0 || currentIndex >= DisplayState.Resident.StaticTextViewer.TextTypes.Count)
                {
                    return;
                }
                HeaderViewContent = DisplayState.Resident.StaticTextViewer.TextTypes[currentIndex].HeaderType switch
                {
                    DisplayStateType.Phonebook => (int)HeaderViewModelTypes.HeaderView3,
                    DisplayStateType.MemoryAlbums => (int)HeaderViewModelTypes.HeaderView4,
                    _ => (int)HeaderViewModelTypes.HeaderView2
                };
                return;
            }

            switch (DisplayState.State)
            {
                case DisplayStateType.Active:
                    HeaderViewContent = (int)HeaderViewModelTypes.HeaderView2;
                    break;
                case DisplayStateType.Dormant:
                    break;
                case DisplayStateType.StaticText:
                    HeaderViewContent = (int)HeaderViewModelTypes.HeaderView2; 
                    break;
                case DisplayStateType.IncomingMessage:
                    HeaderViewContent = (int) HeaderViewModelTypes.HeaderView6;
                    break;
                case DisplayStateType.Phonebook:
                    HeaderViewContent = (int)HeaderViewModelTypes.HeaderView7;
                    break;
                // The header follows the state the user came from: a message view reached from
                // IncomingMessage or StaticText gets HeaderView6, and any other origin gets
                // HeaderView7.
                case DisplayStateType.UserMessage:
                    switch (DisplayState.TransferredFromHandlerForStateType)
                    {
                        case DisplayStateType.IncomingMessage:
                        case DisplayStateType.StaticText:
                            HeaderViewContent = (int) HeaderViewModelTypes.HeaderView6;
                            break;
                        default:
                            HeaderViewContent = (int) HeaderViewModelTypes.HeaderView7;
                            break;
                    }

                    break;
                // Here only IncomingMessage as the origin gives HeaderView6; StaticText, which
                // counts for UserMessage, gives HeaderView7.
                case DisplayStateType.IncomingVideoCall:
                    if (DisplayState.TransferredFromHandlerForStateType == DisplayStateType.IncomingMessage)
                    {
                        HeaderViewContent = (int) HeaderViewModelTypes.HeaderView6;
                    }
                    else
                    {
                        HeaderViewContent = (int) HeaderViewModelTypes.HeaderView7;
                    }

                    break;
                // Both memory album states share HeaderView9.
                case DisplayStateType.MemoryAlbums:
                    HeaderViewContent = (int)HeaderViewModelTypes.HeaderView9;
                    break;
                case DisplayStateType.MemoryAlbumItem:
                    HeaderViewContent = (int)HeaderViewModelTypes.HeaderView9;
                    break;
                default:
                    HeaderViewContent = (int)HeaderViewModelTypes.HeaderView0;
                    break;
            }
        }

        /// <summary>
        /// As in the footer, Activated or DeActivated runs before the flag is stored, so IsActive
        /// still returns the old value during those calls.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value)
                    Activated();
                else
                    DeActivated();

                _isActive = value;
            }
        }

        public event EventHandler IsActiveChanged
        {
            add { }
            remove { }
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        public void Activated()
        {
            ChooseHeader();
        }

        /// <summary>
        /// RefreshDisplayState must run before Activated so the header is chosen from the refreshed
        /// state rather than the previous one.
        /// </summary>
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
