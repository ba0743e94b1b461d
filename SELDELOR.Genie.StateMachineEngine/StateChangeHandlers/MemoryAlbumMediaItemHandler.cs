/*
 * Drives the screen that steps a resident through memory album media in one of two modes, chosen
 * by which handler transferred control. New-item mode walks unviewed items across albums. Album
 * mode walks the selected album in a sorted order. TransferFromHandler records the origin, sorts
 * in album mode, then selects and stamps the first item, and each Next repeats that until nothing
 * is left. Selection lives in IsSelected flags on the shared resident state, so the current album
 * and item are found by searching those flags.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class MemoryAlbumMediaItemHandler : StateChangeHandlerBase
    {
        /// <summary>
        /// Static, so every instance shares it; each constructor overwrites it when the setting
        /// exists and otherwise leaves the earlier value, false by default.
        /// </summary>
        private static bool _markMediaViewed;

        public MemoryAlbumMediaItemHandler(IApiRequest apiRequest)
        {
            StateChangeHandlerBase.ApiRequest = apiRequest;
            HandlerForState = DisplayStateType.MemoryAlbumsMediaItems;
            var markMediaViewedString = ConfigurationManager.AppSettings["MarkMemoryAlbumItemsAsViewed"];
            if (markMediaViewedString != null)
            {
                // bool.Parse accepts only "true" or "false", in any case and with surrounding
                // spaces, and throws FormatException for anything else, which fails the
                // constructor.
                _markMediaViewed = bool.Parse(markMediaViewedString);
            }
        }

        #region "POCOs"

        /// <summary>
        /// Both modes compare the same origin against different states, so at most one is true;
        /// from any other origin both are false and the stepping helpers return false or null.
        /// </summary>
        private static bool ViewModeAlbumItems => CurrentState.TransferredFromHandlerForStateType == DisplayStateType.MemoryAlbumsWelcome;
        private static bool ViewModeNewItems => CurrentState.TransferredFromHandlerForStateType == DisplayStateType.StaticTextView ||
                                                CurrentState.TransferredFromHandlerForStateType == DisplayStateType.PhoneBookToHandsetConnected;

        private static MemoryAlbumState CurrentAlbum
        {
            // there should only be one selected always
            get
            {
                return CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected);
            }
        }

        /// <summary>
        /// Re-searched on every access, so it reflects flags just changed by SetCurrentAlbumAndItem
        /// or OrganizeAlbumItems; null when no album is selected or the selected album has no
        /// selected item.
        /// </summary>
        private static MemoryAlbumMediaItemState CurrentMediaItem
        {
            get
            {
                var album = CurrentAlbum;
                if (album == null) return null;
                // there should only be one selected always
                return album.AlbumMediaItems.FirstOrDefault(a => a.IsSelected);
            }
        }

        private static bool AskToReplaceHandset => CurrentState.HandsetStatus == HandsetStatusType.Connected;

        #endregion

        #region "Helper methods"

        private static bool AnyItemsLeftToView()
        {
            if (ViewModeNewItems) return HasNewMemoryAlbumItems();
            if (ViewModeAlbumItems) return NextItemInTheCurrentAlbum() != null;
            return false;
        }

        /// <summary>
        /// DateLastViewed is stamped locally whatever the setting says, and that stamp keeps
        /// new-item mode from choosing the same item again, because SelectNextMediaItemToView looks
        /// for items without a view date. Returns false only when nothing is selected.
        /// </summary>
        private static bool MarkItemAsViewed()
        {
            if (CurrentMediaItem == null) return false;
            CurrentMediaItem.DateLastViewed = DateTimeOffset.Now;
            if (_markMediaViewed)
            {
                ApiRequest.MarkMediaAsViewedAsync(CurrentMediaItem.Id);
            }
            else
            {
                LogInfo($"View date for media item Id {CurrentMediaItem.Id} is not logged. Config value [MarkMemoryAlbumItemsAsViewed] is false.");
            }
            return true;
        }

        /// <summary>
        /// Clears selection, replay prompts and player status on every item of every album before
        /// selecting, so a chosen item always starts at NotAvailable. Only the first album matching
        /// albumId is selected; if it lacks itemId, that album stays selected but the method
        /// returns false.
        /// </summary>
        private static bool SetCurrentAlbumAndItem(int albumId, int itemId)
        {
            // reset all album media items and albums
            foreach (var ma in CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums)
            {
                ma.IsSelected = false;
                foreach (var mai in ma.AlbumMediaItems)
                {
                    mai.AskToReplayMedia = false;
                    mai.MediaPlayerStatus = MediaStatusType.NotAvailable;
                    mai.IsSelected = false;
                }
            }
            foreach (var album in CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums)
            {
                album.IsSelected = album.Id == albumId;
                if (album.IsSelected)
                {
                    foreach (var mai in album.AlbumMediaItems)
                    {
                        if (mai.Id != itemId) continue;
                        mai.IsSelected = true;
                        break;
                    }
                    break;
                }
            }
            return CurrentAlbum != null && CurrentMediaItem != null;
        }

        /// <summary>
        /// Assigns contiguous SortOrder values 0 to n-1 for NextItemInTheCurrentAlbum to step
        /// through. Example: new items A (added day 2) and B (day 1), and viewed C (09:30) and D
        /// (09:00), give B=0, A=1, D=2, C=3. Clearing IsSelected leaves no current item, so the
        /// next lookup starts at 0. CurrentAlbum must be non-null, which TransferFromHandler checks
        /// first.
        /// </summary>
        private static void OrganizeAlbumItems()
        {
            // organize album items - new first followed by viewed, each new then older views first.
            var results = CurrentAlbum.AlbumMediaItems.Where(mi => !mi.DateLastViewed.HasValue).OrderBy(v => v.DateAdded).ToList();
            results.AddRange(CurrentAlbum.AlbumMediaItems.Where(mi => mi.DateLastViewed.HasValue).OrderBy(ai => ai.DateLastViewed).ToList());
            int sortOrder = 0;
            foreach (var mi in results)
            {
                mi.IsSelected = false;
                mi.SortOrder = sortOrder;
                sortOrder++;
            }
        }


        /// <summary>
        /// With no current item, it starts at SortOrder 0; otherwise it looks for the current
        /// SortOrder plus one. Example: with four items and current SortOrder 3, the target is 4,
        /// which is not below Count 4, so null ends the album. A missing order value is logged and
        /// also ends the walk.
        /// </summary>
        private static MemoryAlbumMediaItemState NextItemInTheCurrentAlbum()
        {
            MemoryAlbumMediaItemState item;
            if (CurrentMediaItem == null)
            {
                // should only happen when CurrentState.TransferredFromHandlerForStateType == DisplayStateType.PhoneBookToHandsetConnected;
                item = CurrentAlbum.AlbumMediaItems.FirstOrDefault(i => i.SortOrder == 0);
                if (item == null)
                {
                    LogError(MethodBase.GetCurrentMethod()?.Name,
                        $"Memory album item with a sort order of 0 was not found in album with Id {CurrentAlbum.Id}");
                    return null;
                }
            }
            else
            {
                // get the next item
                int indexOrder = CurrentMediaItem.SortOrder + 1;
                if (indexOrder >= CurrentAlbum.AlbumMediaItems.Count)
                {
                    return null;
                }

                item = CurrentAlbum.AlbumMediaItems.FirstOrDefault(i => i.SortOrder == indexOrder);
                if (item == null)
                {
                    LogError(MethodBase.GetCurrentMethod()?.Name,
                        $"Memory album item with a sort order of {indexOrder} was not found in album with Id {CurrentAlbum.Id}");
                    return null;
                }
            }

            return item;
        }

        private static bool SelectNextMediaItemToView()
        {
            if (ViewModeNewItems)
            {
                // Takes the first album flagged HasNew and its first item without a view date,
                // both in list order.
                var album = CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.HasNew);
                var item = album?.AlbumMediaItems.FirstOrDefault(i => !i.DateLastViewed.HasValue);
                return item != null && SetCurrentAlbumAndItem(album.Id, item.Id);
            }

            if (ViewModeAlbumItems)
            {
                var item = NextItemInTheCurrentAlbum();
                // CurrentAlbum is read before SetCurrentAlbumAndItem resets the flags, so the id
                // of the album that is still selected is passed.
                return item != null && SetCurrentAlbumAndItem(CurrentAlbum.Id, item.Id);
            }

            return false;
        }

        #endregion


        #region "StateChangeHandlerBase implementation"

        // The only actionType sent in in a DisplayMediaStatusMessage
        public override void HandleSpecialAction(SpecialActionType actionType, object actionData = null)
        {
            if (!(actionData is DisplayMediaStatusMessage mm)) return;
            if (CurrentMediaItem == null) return;
            CurrentMediaItem.MediaPlayerStatus = mm.Status;
            // CurrentAlbum is non-null here because a selected item was found inside it. The
            // replay prompt is offered only for finished media outside slide shows. A finished
            // slide show item is instead marked viewed.
            CurrentMediaItem.AskToReplayMedia = mm.Status == MediaStatusType.Finished && !CurrentAlbum.IsSlideShow;
            
            if (mm.Status == MediaStatusType.Finished && CurrentAlbum.IsSlideShow) // auto-set viewed for slide show after it ends
            {
                MarkItemAsViewed();
            }
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.None)
        {
            // Stored first because both view-mode properties read it.
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            SetDisplayModeAndState(KioskModeType.Default, DisplayStateType.MemoryAlbumsMediaItems);
            if (ViewModeAlbumItems)
            {
                if (CurrentAlbum == null) return false;
                OrganizeAlbumItems();
            }
            // Short-circuits left to right: if no item is left, none can be selected, or none is
            // selected, it returns false without running the later steps.
            return AnyItemsLeftToView() && SelectNextMediaItemToView() && MarkItemAsViewed();
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            switch (userActionType)
            {
                case UserActionType.Next: // view next item - new or in current album
                    // While the handset is connected, Next is refused and nothing changes.
                    if (AskToReplaceHandset) return false;
                    if (AnyItemsLeftToView())
                    {
                        return SelectNextMediaItemToView() && MarkItemAsViewed();
                    }
                    // Reached only when nothing is left to view in the current mode.
                    if (ViewModeNewItems)
                    {
                        return TransferControlToStaticTextView(new List<StaticTextAndHeaderState>
                        {
                            new StaticTextAndHeaderState
                            {
                               HeaderType = DisplayStateType.NoNewMemoryAlbumItemsWelcome, StaticText = StaticTextType.NoNewAlbumMedia, ShowHiResidentName = false
                            }
                        }, DisplayStateType.PhoneBookWelcome);
                    }
                    if (ViewModeAlbumItems)
                    {
                        // Clears item selection before returning to the album list, but the album
                        // itself stays selected.
                        foreach (MemoryAlbumMediaItemState ai in CurrentAlbum.AlbumMediaItems)
                        {
                            ai.IsSelected = false;
                        }
                        return TransferControlToMemoryAlbums(HandlerForState, UserActionType.MemoryAlbums);
                    }

                    return false;
                case UserActionType.Play: // play/pause audio/video
                    if (AskToReplaceHandset || CurrentMediaItem == null)
                    {
                        return false;
                    }
                    // Only audio and video items can be played or paused.
                    if (CurrentMediaItem.GenieMediaItem.ContentType != ResidentMediaContentType.Video && CurrentMediaItem.GenieMediaItem.ContentType != ResidentMediaContentType.Audio)
                    {
                        return false;
                    }
                    switch (CurrentMediaItem.MediaPlayerStatus)
                    {
                        case MediaStatusType.Finished:
                            // make sure the current state is capture in view mode
                            return SetCurrentAlbumAndItem(CurrentAlbum.Id, CurrentMediaItem.Id);
                        case MediaStatusType.Paused:
                            CurrentMediaItem.MediaPlayerStatus = MediaStatusType.Playing;
                            return true;
                        case MediaStatusType.Playing:
                            CurrentMediaItem.MediaPlayerStatus = MediaStatusType.Paused;
                            return true;
                    }
                    // Any other status, such as NotAvailable, is refused.
                    return false;
                case UserActionType.Up: // TV Only
                    return true;
                case UserActionType.Down: // TV Only
                    return true;
                default:
                    LogWarn(MethodBase.GetCurrentMethod()?.Name, $"Unhandled or unexpected user action type: {userActionType}");
                    return false;
            }
        }

        #endregion
    }
}
