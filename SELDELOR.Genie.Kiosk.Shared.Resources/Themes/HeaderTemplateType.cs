namespace SELDELOR.Genie.Kiosk.Shared.Resources.Themes
{
    /// <summary>
    /// The header titles; HeaderDataTemplateSelector gives each its template.
    /// </summary>
    public enum HeaderTemplateType
    {
        Placeholder,
        Welcome,
        NewMessages,
        PhoneBook,
        SendMessageToUser,
        MemoryAlbums,
        GenieManuals,
        GenieBlue,
        GeniePink,
        GenieYellow
    }
}
