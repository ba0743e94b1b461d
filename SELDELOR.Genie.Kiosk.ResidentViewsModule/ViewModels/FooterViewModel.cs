/*
 * Picks which footer variant the resident kiosk shows and stores it in FooterViewContent as an
 * integer cast from FooterViewModelTypes. Each activation runs ChooseFooter, through the IsActive
 * setter or through ReActivate. ChooseFooter reads the shared DisplayState: key slot, handset,
 * current state and resident data. For each state it either sets a fixed value or delegates to one
 * helper, and the helpers only read DisplayState and return a value, so ChooseFooter alone writes
 * the property. ReActivate refreshes DisplayState before choosing, so the choice uses current
 * data.
 */
using System;
using System.Linq;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// Implements IActiveAware so the region can switch the view on and off; the footer is
    /// recomputed only through Activated.
    /// </summary>
    public class FooterViewModel : ResidentViewModelBase, IView, IActiveAware
    {
    
        public const string ViewName = "FooterView";
        /// <summary>
        /// Starts at 0 and keeps that value until the first activation chooses a footer.
        /// </summary>
        private int _footerViewContent = 0;
        private bool _isActive;

        public FooterViewModel(IRegionManager regionManager) : base(regionManager)
        {
           
        }

        /// <summary>
        /// Integer form of a FooterViewModelTypes member for the view to bind against; writes go
        /// through SetProperty rather than straight to the field, so a change can be reported.
        /// </summary>
        public int FooterViewContent
        {
            get { return _footerViewContent; }
            set { SetProperty(ref _footerViewContent, value); }
        }
        /// <summary>
        /// Sets a value for every state except Dormant, which leaves whatever footer was chosen
        /// before; states with no case fall back to FooterView0.
        /// </summary>
        private void ChooseFooter()
        {
            // Without a key card in the slot the default footer is shown; the state switch
            // chooses it during a session.
            if (DisplayState.KeySlotStatus != KeySlotStatusType.Inserted)
            { 
                FooterViewContent = (int)FooterViewModelTypes.FooterView0;
                return;
            }
            switch (DisplayState.State)
            {
                // During an incoming video call the footer follows the handset: off hook gives
                // FooterView34, on hook FooterView0.
                case DisplayStateType.IncomingVideoCall:
                    FooterViewContent = DisplayState.HandsetStatus == HandsetStatusType.OffHook ? (int)FooterViewModelTypes.FooterView34 : (int)FooterViewModelTypes.FooterView0;
                    break;
                case DisplayStateType.Active:
                    FooterViewContent = (int)FooterViewModelTypes.FooterView0;
                    break;
                // No assignment here, so the previous footer stays visible.
                case DisplayStateType.Dormant:
                    break;
                case DisplayStateType.StaticText:
                    FooterViewContent = (int)FooterViewModelTypes.FooterView34;
                    break;
                case DisplayStateType.IncomingMessage:
                    FooterViewContent = (int)FooterViewModelTypes.FooterView34;
                    break;
                case DisplayStateType.Phonebook:
                    FooterViewContent = PhoneBookFooter();
                    break;
                case DisplayStateType.UserMessage:
                    FooterViewContent = UserMessageFooter();
                    break;
                 case DisplayStateType.MemoryAlbums:
                    FooterViewContent = MemoryAlbumsFooter();
                    break;
                 case DisplayStateType.MemoryAlbumItem:
                    FooterViewContent = MemoryAlbumItemFooter();
                    break;
                 // Reads the text type at the viewer's current index; NoCalling text gives
                 // FooterView0, every other type FooterView34.
                 case DisplayStateType.UserStatusTextViewer:
                         var staticTextType =
                             DisplayState.Resident.StaticTextViewer.TextTypes[DisplayState.Resident.StaticTextViewer.CurrentIndex];
                     FooterViewContent = staticTextType.StaticText == StaticTextType.NoCalling
                         ? (int)FooterViewModelTypes.FooterView0
                         : (int)FooterViewModelTypes.FooterView34;
                     break;
                default:
                    FooterViewContent = (int)FooterViewModelTypes.FooterView0;
                    break;
            }

        }

        /// <summary>
        /// Resolves the footer from the selected item of the selected album. Example: a seen image
        /// whose player reports Corrupt gives FooterView13, while the same item still marked new
        /// gives FooterView16.
        /// </summary>
        private int MemoryAlbumItemFooter()
        {
            var selectedAlbum = DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected);
            var selectedAlbumMediaItem = selectedAlbum?.AlbumMediaItems.FirstOrDefault(i => i.IsSelected);

            // A missing selected album or a missing selected item gives FooterView27; the
            // null-conditional keeps a missing album from being dereferenced.
            if (selectedAlbumMediaItem == null) return (int)FooterViewModelTypes.FooterView27;

            var typeIsImage = selectedAlbumMediaItem.GenieMediaItem.ContentType == ResidentMediaContentType.ImageWithOptionalAudio || selectedAlbumMediaItem.GenieMediaItem.ContentType == ResidentMediaContentType.ImageWithoutAudio;
            // Only the two image content types get status-based footers; any other content type
            // gets FooterView34.
            if (!typeIsImage) return (int)FooterViewModelTypes.FooterView34;

            // Image..
            if (selectedAlbumMediaItem.IsNew)
            {
                // Image and unseen
                switch (selectedAlbumMediaItem.MediaPlayerStatus)
                {
                    case MediaStatusType.Ready: //Valid image but we havent seen it yet
                        return (int) FooterViewModelTypes.FooterView0;
                    case MediaStatusType.Paused:
                    case MediaStatusType.Playing:
                        return (int)FooterViewModelTypes.FooterView15;
                    case MediaStatusType.Corrupt:
                        return (int)FooterViewModelTypes.FooterView16;
                    case MediaStatusType.Error:
                        return (int)FooterViewModelTypes.FooterView34;
                    default: // Image is not ready just show we are loading
                        return (int)FooterViewModelTypes.FooterView0;
                }
            }
            // Image and seen
            switch (selectedAlbumMediaItem.MediaPlayerStatus)
            {
                // For a seen image every status except Corrupt and Error, including statuses with
                // no case, gives FooterView12.
                case MediaStatusType.Ready:
                    return (int)FooterViewModelTypes.FooterView12;
                case MediaStatusType.Paused:
                case MediaStatusType.Playing:
                    return (int)FooterViewModelTypes.FooterView12;
                case MediaStatusType.Corrupt:
                    return (int)FooterViewModelTypes.FooterView13;
                case MediaStatusType.Error:
                    return (int)FooterViewModelTypes.FooterView34;
                default: // Image is not ready just show we are loading
                    return (int)FooterViewModelTypes.FooterView12;
            }
        }

        /// <summary>
        /// Uses the list order of MemoryAlbums, not names. A selected album whose Id matches the
        /// last entry gives FooterView30, and any earlier album gives FooterView26. Example: with
        /// albums A, B, C and B selected, the Ids differ, so the result is FooterView26.
        /// </summary>
        private int MemoryAlbumsFooter()
        {
            var selectedAlbum = DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected);
            // With no album selected, a warning is logged and the footer falls back to
            // FooterView34 instead of failing.
            if (selectedAlbum == null)
            {
                GetLogger().Warn("MemoryAlbumsFooter: No memory album is selected! Defaulting footer to 'Press Go To Continue'");
                return (int)FooterViewModelTypes.FooterView34;
            }

            var lastAlbum = DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums.LastOrDefault();
            if (lastAlbum == null)
            {
                GetLogger().Warn("MemoryAlbumsFooter: lastAlbum is undefined! Defaulting footer to 'Press Go To Continue'");
                return (int)FooterViewModelTypes.FooterView34;
            }

            if (selectedAlbum.Id == lastAlbum.Id)
            {
                // Last album
                return (int)FooterViewModelTypes.FooterView30;
            }

            // Not last
            return (int)FooterViewModelTypes.FooterView26;

        }

        /// <summary>
        /// Finds the message by the viewer's SelectedMessageId, then decides by handset, content
        /// type, seen state and media status, in that order.
        /// </summary>
        private int UserMessageFooter()
        {
            var message = DisplayState.Resident.Messages.FirstOrDefault(m =>
                m.Id == DisplayState.Resident.MessageViewer.SelectedMessageId);

            // An id that matches no message gives FooterView34 before any other check.
            if (message == null)
            {
                return (int)FooterViewModelTypes.FooterView34;
            }
            // The handset check comes before the content check. With the handset on hook, any
            // found message gives FooterView2 once SendMessageToUser reports it as sent, and
            // FooterView1 otherwise.
            if (DisplayState.HandsetStatus == HandsetStatusType.OnHook)
            {
                if (DisplayState.Resident.SendMessageToUser.IsSent)
                {
                    return (int)FooterViewModelTypes.FooterView2;
                }
                return (int)FooterViewModelTypes.FooterView1;
            }

            var isMedia = false;
            if (message != null)
                switch (message.MessageContent)
                {
                    case ResidentMediaContentType.ImageWithoutAudio:
                    case ResidentMediaContentType.ImageWithOptionalAudio:
                        isMedia = true;
                        break;
                    default:
                        isMedia = false;
                        break;
                }

            // With the handset off hook, messages that are not images get FooterView34.
            if (!isMedia)
            {
                return (int)FooterViewModelTypes.FooterView34;
            };


            // Unlike MemoryAlbumItemFooter, the status comes from the message viewer rather than
            // the item, and Paused has no case, so it falls to the default FooterView34. For an
            // unseen image, Ready and Playing give FooterView15 and Corrupt gives FooterView16.
            if (message.MessageStatus == ResidentMessageStatusType.Unseen)
            {
                switch (DisplayState.Resident.MessageViewer.SelectedMessageMediaStatus)
                {
                    case MediaStatusType.Ready: //Valid image but we havent seen it yet
                        return (int)FooterViewModelTypes.FooterView15; 
                    case MediaStatusType.Playing:
                        return (int)FooterViewModelTypes.FooterView15;
                    case MediaStatusType.Corrupt:
                        return (int)FooterViewModelTypes.FooterView16;
                    case MediaStatusType.Error:
                        return (int)FooterViewModelTypes.FooterView34;
                    default: // MediaStatusType.Loading:
                        return (int)FooterViewModelTypes.FooterView34; // Image is not ready just show we are loading
                }

            }
            // For a seen image, Ready and Playing give FooterView12, Corrupt gives FooterView13
            // and anything else FooterView34.
            switch (DisplayState.Resident.MessageViewer.SelectedMessageMediaStatus)
            {
                case MediaStatusType.Ready:
                    return (int)FooterViewModelTypes.FooterView12;
                case MediaStatusType.Playing:
                    return (int)FooterViewModelTypes.FooterView12;
                case MediaStatusType.Corrupt:
                    return (int)FooterViewModelTypes.FooterView13;
                case MediaStatusType.Error:
                    return (int)FooterViewModelTypes.FooterView34; 
                default: // MediaStatusType.Loading:
                    return (int)FooterViewModelTypes.FooterView34; // Image is not ready just show we are loading
            }
           
        }

        /// <summary>
        /// Chooses the phonebook footer from two things: whether the selected user is last in name
        /// order, and whether that user has message ids.
        /// </summary>
        private int PhoneBookFooter()
        {
            //If there is only one user, we dont have a selectedUser and therfor we dont have a user being selected
            //However, we sould still display the conditional footers correctly

            if (DisplayState.Resident.PhoneBook.Users.Count == 1)
            {                           //If there are any messages Id's         //Any 0 Msgids => neither button call or msg             Any messages to display => Both call and msg
                return DisplayState.Resident.PhoneBook.Users[0].MessageIds.Any() ? (int)FooterViewModelTypes.FooterView37 : (int)FooterViewModelTypes.FooterView36;
            }

            // The selection is read from Resident.Users and matched to its phonebook entry by
            // UserId; a missing selection or a missing entry gives FooterView23.
            var selectedUser =
                DisplayState.Resident.Users.FirstOrDefault(u => u.IsSelected);

            if (selectedUser == null)
            {
                return (int)FooterViewModelTypes.FooterView23;
            }

            var phoneBookUser =
                DisplayState.Resident.PhoneBook.Users.FirstOrDefault(u => u.UserId == selectedUser.Id);

            if (phoneBookUser == null)
            {
                return (int)FooterViewModelTypes.FooterView23;
            }

            // Sorts the phonebook residents by Name, and the last one is treated as the final
            // user. Example: with Ann, Bob and Cy, selecting Cy with no message ids gives
            // FooterView36, and with message ids gives FooterView37.
            var orderedUsers = DisplayState.Resident.Users.Where(u =>
                    DisplayState.Resident.PhoneBookUserIds.Contains(u.Id))
                    .OrderBy(x => x.Name);

            var ommitFinalUser = orderedUsers.Last();
            if (phoneBookUser.UserId == ommitFinalUser.Id && !phoneBookUser.MessageIds.Any())
            {
                return (int)FooterViewModelTypes.FooterView36;
            }

            if (phoneBookUser.UserId == ommitFinalUser.Id && phoneBookUser.MessageIds.Any())
            {
                return (int)FooterViewModelTypes.FooterView37;
            }

            // For any user before the last, no message ids gives FooterView22; otherwise the
            // result is FooterView23, for example Ann with one message id.
            if (!phoneBookUser.MessageIds.Any())
            {
                return (int)FooterViewModelTypes.FooterView22;
            }

            return (int)FooterViewModelTypes.FooterView23;
        }

        /// <summary>
        /// The setter runs Activated or DeActivated before storing the flag, so during those calls
        /// IsActive still returns the old value.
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
            add {}
            remove {  }
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        public void Activated()
        {
            ChooseFooter();
        }

        /// <summary>
        /// Does nothing, so the last chosen footer stays set while the view is inactive.
        /// </summary>
        public void DeActivated()
        {
        }

        /// <summary>
        /// RefreshDisplayState runs before Activated so the footer is chosen from the refreshed
        /// state; in the reverse order it would be chosen from the previous state.
        /// </summary>
        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();

        }
    }
}
