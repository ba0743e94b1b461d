/*
 * Chooses the static text DataTemplate from a StaticTextTemplateType value with a switch
 * expression that maps fifteen enum members to the property of the matching name with TextTemplate
 * appended. A null item returns null, and any other value falls back to NothingToDoTextTemplate.
 */
using System.Windows;
using System.Windows.Controls;
namespace SELDELOR.Genie.Kiosk.Shared.Resources.Themes
{
    public class StaticTextTemplateSelector : DataTemplateSelector
    {
        #region Templates

        /// <summary>
        /// Also the discard arm of the switch, so leaving it unset leaves both NothingToDo and
        /// unknown values without a template.
        /// </summary>
        public DataTemplate NothingToDoTextTemplate { get; set; }

        public DataTemplate ResidentChoosesWhatToDoTextTemplate { get; set; }

        public DataTemplate NoUsersTextTemplate { get; set; }

        public DataTemplate NoMemoryAlbumsTextTemplate { get; set; }

        public DataTemplate EndOfYourMemoryAlbumsTextTemplate { get; set; }

        public DataTemplate LastNewMessageTextTemplate { get; set; }

        public DataTemplate EndOfAllNewStuffTextTemplate { get; set; }

        public DataTemplate EndOfNewMessagesGoForNewItemsTextTemplate { get; set; }

        public DataTemplate NowAllOfYourMessagesTextTemplate { get; set; }

        public DataTemplate InThesePhoneBooksTextTemplate { get; set; }

        public DataTemplate EndOfYourPhoneBookTextTemplate { get; set; }

        public DataTemplate LookAtYourMemoryAlbumsTextTemplate { get; set; }

        public DataTemplate YouHaveSelectedMemoryAlbumsTextTemplate { get; set; }

        public DataTemplate MemoryAlbumsYouWouldLikeToViewTextTemplate { get; set; }

        public DataTemplate DeactivationMessageTextTemplate { get; set; }
        
        #endregion Templates

        public override DataTemplate SelectTemplate(object staticTextType, DependencyObject container)
        {
            // Null gives null rather than the fallback; a non-null item that is not a
            // StaticTextTemplateType makes the next cast throw.
            if (staticTextType == null) return null;
            StaticTextTemplateType type = (StaticTextTemplateType)staticTextType;

            // Arms are matched by value, so their order does not matter; the discard arm covers
            // anything outside the listed members, for example (StaticTextTemplateType)999, and
            // returns NothingToDoTextTemplate.
            return type switch
            {
                StaticTextTemplateType.NothingToDo => NothingToDoTextTemplate,
                StaticTextTemplateType.ResidentChoosesWhatToDo => ResidentChoosesWhatToDoTextTemplate,
                StaticTextTemplateType.EndOfAllNewStuff => EndOfAllNewStuffTextTemplate,
                StaticTextTemplateType.EndOfNewMessagesGoForNewItems => EndOfNewMessagesGoForNewItemsTextTemplate,
                StaticTextTemplateType.LastNewMessage => LastNewMessageTextTemplate,
                StaticTextTemplateType.NowAllOfYourMessages => NowAllOfYourMessagesTextTemplate,
                StaticTextTemplateType.InThesePhoneBooks => InThesePhoneBooksTextTemplate,
                StaticTextTemplateType.EndOfYourPhoneBook => EndOfYourPhoneBookTextTemplate,
                StaticTextTemplateType.LookAtYourMemoryAlbums => LookAtYourMemoryAlbumsTextTemplate,
                StaticTextTemplateType.YouHaveSelectedMemoryAlbums => YouHaveSelectedMemoryAlbumsTextTemplate,
                StaticTextTemplateType.MemoryAlbumsYouWouldLikeToView => MemoryAlbumsYouWouldLikeToViewTextTemplate,
                StaticTextTemplateType.EndOfYourMemoryAlbums => EndOfYourMemoryAlbumsTextTemplate,
                StaticTextTemplateType.NoUsers => NoUsersTextTemplate,
                StaticTextTemplateType.NoMemoryAlbums => NoMemoryAlbumsTextTemplate,
                StaticTextTemplateType.DeactivationMessage => DeactivationMessageTextTemplate,
                _ => NothingToDoTextTemplate
            };
        }
    }
}
