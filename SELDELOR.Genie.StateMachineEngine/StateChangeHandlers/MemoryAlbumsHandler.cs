/*
 * Shows a resident's memory albums as a carousel of up to three and moves the selection through
 * them. The selected album gets CarouselOrder 1, the albums after it get 2 and 3, and all others
 * get 0. Every album's media items are deselected whenever the selection changes. The handler
 * keeps its own selected index, seeded from the album flagged IsSelected, and advances it on entry
 * and on the next-album action. Past the last album it wraps to the first, except in MashGo mode,
 * where a static last-album message is shown instead. The listen button opens the media item
 * handler for the selected album.
 */
using System.Collections.Generic;
using System.Linq;
using SELDELOR.Genie.ApiRequestService;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.StateMachineEngine.StateChangeHandlers
{
    public class MemoryAlbumsHandler : StateChangeHandlerBase
    {
        /// <summary>
        /// Upper bound on carousel positions; _actualMaxAlbumsToShow lowers it to the album count
        /// when there are fewer albums.
        /// </summary>
        private const int MaxNumberOfAlbumsToShow = 3;

        private int _actualMaxAlbumsToShow;
        private MemoryAlbumState _selectedAlbum;
        private int _selectedAlbumIndex;

        public MemoryAlbumsHandler(IApiRequest apiRequest)
        {
            HandlerForState = DisplayStateType.Albums;
            ApiRequest = apiRequest;
            // With no albums the fields keep their defaults, and HandleUserAction redirects to the
            // no-albums message before using them.
            if (NumberOfAlbums > 0)
            {
                InitializePrivateProperties();
            }
        }

        private static int NumberOfAlbums => CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums.Count;

        private void InitializePrivateProperties()
        {
            // Falls back to the first album when none is flagged, so the index below is 0 in that
            // case.
            _selectedAlbum = CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums.FirstOrDefault(a => a.IsSelected) ??
                             CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums[0];
            _selectedAlbumIndex = CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums.FindIndex(x => x == _selectedAlbum);

            _actualMaxAlbumsToShow = MaxNumberOfAlbumsToShow;
            // Example: with 2 albums the carousel shows 2; with 5 albums it shows 3.
            if (_actualMaxAlbumsToShow >= NumberOfAlbums)
            {
                _actualMaxAlbumsToShow = NumberOfAlbums;
            }
        }

        private static void UpdateDisplayStateToIndicateSelected(int indexOfAlbumToSelect)
        {
            // The index is resolved to an Id, and albums are compared by Id, so albums sharing an
            // Id would all be marked selected.
            var idOfAlbumToSelect = CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums[indexOfAlbumToSelect].Id;

            // All albums need to know that they are NOT selected now.
            foreach (var album in CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums)
            {
                if (album.Id == idOfAlbumToSelect)
                {
                    album.IsSelected = true;
                    album.CarouselOrder = 1;
                }
                else
                {
                    album.IsSelected = false;
                    album.CarouselOrder = 0;
                }

                foreach (var albumMediaItem in album.AlbumMediaItems)
                {
                    albumMediaItem.IsSelected = false;
                }
            }
        }

        private void SelectAlbumAtIndex(int indexOfAlbumToSelect)
        {
            // Checked before wrapping: in MashGo mode, stepping past the last album shows the
            // last-album message and leaves every album's flags and carousel order unchanged.
            if (indexOfAlbumToSelect >= NumberOfAlbums && CurrentState.Resident.MashGoMode)
            {
                TransferControlToStaticTextView(new List<StaticTextAndHeaderState>
                {
                    new StaticTextAndHeaderState { HeaderType = DisplayStateType.Albums, StaticText = StaticTextType.ThatIsTheLastMemoryAlbum, ShowHiResidentName = true },
                    new StaticTextAndHeaderState { HeaderType = DisplayStateType.GenieInfo, StaticText = StaticTextType.WarmWelcome, ShowHiResidentName = false }
                }, DisplayStateType.StaticTextMessageWithHeaderWithReset);
                return;
            }

            if (indexOfAlbumToSelect >= NumberOfAlbums)
            {
                indexOfAlbumToSelect = 0;
            }

            _selectedAlbumIndex = indexOfAlbumToSelect;
            UpdateDisplayStateToIndicateSelected(indexOfAlbumToSelect);

            // Gives the albums after the selected one the orders 2 and 3, up to the carousel size,
            // without wrapping. For example, with 4 albums and index 3 selected, only that album
            // gets an order, because index 4 stops the loop.
            for (var i = 2; i <= _actualMaxAlbumsToShow; i++)
            {
                indexOfAlbumToSelect++;
                if (indexOfAlbumToSelect >= NumberOfAlbums)
                {
                    break;
                }

                CurrentState.Resident.MemoryAlbumCollection.MemoryAlbums[indexOfAlbumToSelect].CarouselOrder = i;
            }
        }

        public override bool TransferFromHandler(DisplayStateType fromHandler, UserActionType userActionType = UserActionType.NoAction)
        {
            CurrentState.TransferredFromHandlerForStateType = fromHandler;
            // A last button id of 5 turns entry into a previous-album request; any other id
            // advances the stored index by one before showing it.
            if (CurrentState.LastButtonPressedId == 5)
            {
                return HandleUserAction(UserActionType.SelectPreviousAlbum);
            }

            // Example: with the constructor seeding index 0, entry selects index 1; from the last
            // album it wraps to 0, or shows the last-album message in MashGo mode.
            _selectedAlbumIndex++;
            return HandleUserAction(UserActionType.NoAction);
        }

        public override bool HandleUserAction(UserActionType userActionType, object actionData = null)
        {
            SetDisplayModeAndState(KioskModeType.Listen, DisplayStateType.Albums);

            // Checked before the switch, so with no albums every action, even a handset change,
            // ends on the no-albums message.
            if (NumberOfAlbums == 0)
            {
                return TransferControlToStaticTextView(new List<StaticTextAndHeaderState>
                {
                    new StaticTextAndHeaderState { HeaderType = DisplayStateType.Albums, StaticText = StaticTextType.NoMemoryAlbumsChooseAnother, ShowHiResidentName = true },
                    new StaticTextAndHeaderState { HeaderType = DisplayStateType.GenieInfo, StaticText = StaticTextType.WarmWelcome, ShowHiResidentName = false }
                }, DisplayStateType.StaticTextMessageWithHeaderWithReset);
            }

            switch (userActionType)
            {
                case UserActionType.NoAction:
                    SelectAlbumAtIndex(_selectedAlbumIndex);
                    return true;

                case UserActionType.ListenButtonPressed:
                {
                    if (CurrentState.HandsetStatus == HandsetStatusType.DoNotDisturb)
                    {
                        // Should NOT transfer if Do Not Disturb mode is activated.
                        return false;
                    }

                    // The result of the transfer is ignored; this handler reports true once the
                    // transfer has been attempted.
                    new MemoryAlbumMediaItemHandler(ApiRequest).TransferFromHandler(HandlerForState);
                    return true;
                }

                case UserActionType.SelectPreviousAlbum:
                {
                    if (CurrentState.HandsetStatus == HandsetStatusType.DoNotDisturb)
                    {
                        // Should NOT transfer if Do Not Disturb mode is activated.
                        return false;
                    }
                    // Selects the first album, not the album before the current one.
                    SelectAlbumAtIndex(0);
                    return true;
                }

                case UserActionType.SelectNextAlbum:
                {
                    if (CurrentState.HandsetStatus == HandsetStatusType.DoNotDisturb)
                    {
                        // Should NOT transfer if Do Not Disturb mode is activated.
                        return false;
                    }

                    // The index is advanced before the call; SelectAlbumAtIndex stores it after
                    // wrapping past the last album to 0.
                    SelectAlbumAtIndex(++_selectedAlbumIndex);

                    return true;
                }

                case UserActionType.PhoneOffHook:
                    return true;

                case UserActionType.PhoneOnHook:
                    return true;

                default:
                    return false;
            }
        }
    }
}
