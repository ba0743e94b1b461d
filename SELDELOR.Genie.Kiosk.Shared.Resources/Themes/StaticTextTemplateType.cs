/*
 * Lists the static texts a text screen can show. They number from 0 (NothingToDo) up in
 * declaration order, so adding a member anywhere but the end renumbers those after it.
 */
namespace SELDELOR.Genie.Kiosk.Shared.Resources.Themes
{
    /// <summary>
    /// The static texts; StaticTextTemplateSelector gives each its template.
    /// </summary>
    public enum StaticTextTemplateType
    {
        NothingToDo,
        ResidentChoosesWhatToDo,
        EndOfAllNewStuff,
        EndOfNewMessagesGoForNewItems,
        LastNewMessage,
        NowAllOfYourMessages,
        InThesePhoneBooks,
        EndOfYourPhoneBook,
        LookAtYourMemoryAlbums,
        YouHaveSelectedMemoryAlbums,
        MemoryAlbumsYouWouldLikeToView,
        EndOfYourMemoryAlbums,
        NoUsers,
        NoMemoryAlbums,
        DeactivationMessage
    }
}
