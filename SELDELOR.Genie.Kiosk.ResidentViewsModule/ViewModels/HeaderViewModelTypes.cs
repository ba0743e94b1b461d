using SELDELOR.Genie.Kiosk.Shared.Resources.Themes;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// The headers HeaderViewModel chooses. HeaderView shows HeaderViewContent through
    /// HeaderDataTemplateSelector, so each value is the header template it stands for.
    /// </summary>
    public enum HeaderViewModelTypes
    {
        HeaderView0 = (int)HeaderTemplateType.Placeholder,
        HeaderView2 = (int)HeaderTemplateType.Welcome,
        HeaderView3 = (int)HeaderTemplateType.PhoneBook,
        HeaderView4 = (int)HeaderTemplateType.MemoryAlbums,
        HeaderView6 = (int)HeaderTemplateType.NewMessages,
        HeaderView7 = (int)HeaderTemplateType.PhoneBook,
        HeaderView9 = (int)HeaderTemplateType.MemoryAlbums
    }
}
