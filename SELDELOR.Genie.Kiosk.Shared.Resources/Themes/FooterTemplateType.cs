/*
 * Lists the footer prompts of the kiosk screens. No member is given a value, so they number 0, 1,
 * 2 and on in declaration order. NothingToDo is therefore 0, the value of an unset field, and
 * inserting a member anywhere but the end renumbers every member after it.
 */
namespace SELDELOR.Genie.Kiosk.Shared.Resources.Themes
{
    /// <summary>
    /// The footer prompts; FooterDataTemplateSelector gives each its template.
    /// </summary>
    public enum FooterTemplateType
    {
        NothingToDo,
        GoForPhoneBook,
        NewMessages,
        YourNewMessage,
        FirstNewMessage,
        NextNewMessage,
        LeaveNewMessage,
        LeaveNewMessageResume,
        YourMessageLastStuffPause,
        YourMessageLastStuffResume,
        /// <summary>
        /// Pause and Resume variants of one prompt sit next to each other, here and for several
        /// prompts further down.
        /// </summary>
        MessagePlayingPause,
        MessagePlayingResume,
        NextMessage,
        PressGoOrNextToPause,
        PressGoOrNextToResume,
        MessageAndMemoryAlbums,
        SendMessageToUser,
        ReturnToPhoneBook,
        ReturnToPhonebookPause,
        ReturnToPhonebookResume,
        LeaveNewMessageSimple,
        RecordingAMessage,
        ReturnHandset,
        PhoneBookUsersGoOnly,
        PressNextToLeavePhoneBook,
        PressForMemoryAlbums,
        PhoneBookUsersNextOnly,
        PhoneBookUsersGoAndNext,
        GoForThisPersonOrExit,
        GoForThisPersonOrMemoryAlbums,
        MemoryAlbumsSelection,
        MemoryAlbumItemTemplate,
        MemoryAlbumItemPause,
        MemoryAlbumItemResume,
        MemoryAlbumsSelectionWithExit,
        MemoryAlbumLastItemTemplate,
        MemoryAlbumLastItemPause,
        MemoryAlbumLastItemResume,
        ContinueYour
    }
}
