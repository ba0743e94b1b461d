/*
 * Gives each footer view name the number of a FooterTemplateType member, so casting a value to int
 * or to FooterTemplateType yields its footer template. The names are not numbered contiguously,
 * and their values come from FooterTemplateType, not from their suffixes.
 */
using SELDELOR.Genie.Kiosk.Shared.Resources.Themes;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    /// <summary>
    /// The footers FooterViewModel chooses. FooterView shows FooterViewContent through
    /// FooterDataTemplateSelector, so each value is the footer template it stands for.
    /// </summary>
    public enum FooterViewModelTypes
    {
        FooterView0 = (int)FooterTemplateType.NothingToDo,
        FooterView1 = (int)FooterTemplateType.SendMessageToUser,
        FooterView2 = (int)FooterTemplateType.ReturnToPhoneBook,
        /// <summary>
        /// FooterView12 and FooterView13 hold the same value, so they compare equal and a switch
        /// cannot use both as case labels. ToString on that value may return either name.
        /// </summary>
        FooterView12 = (int)FooterTemplateType.NextMessage,
        FooterView13 = (int)FooterTemplateType.NextMessage,
        FooterView15 = (int)FooterTemplateType.PressGoOrNextToPause,
        FooterView16 = (int)FooterTemplateType.NextNewMessage,
        FooterView22 = (int)FooterTemplateType.PhoneBookUsersNextOnly,
        FooterView23 = (int)FooterTemplateType.PhoneBookUsersGoAndNext,
        FooterView26 = (int)FooterTemplateType.MemoryAlbumsSelection,
        FooterView27 = (int)FooterTemplateType.MemoryAlbumItemTemplate,
        FooterView30 = (int)FooterTemplateType.MemoryAlbumsSelectionWithExit,
        FooterView34 = (int)FooterTemplateType.ContinueYour,
        FooterView36 = (int)FooterTemplateType.PressNextToLeavePhoneBook,
        FooterView37 = (int)FooterTemplateType.GoForThisPersonOrExit
    }
}
