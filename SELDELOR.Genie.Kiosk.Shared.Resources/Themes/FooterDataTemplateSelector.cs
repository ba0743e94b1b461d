/*
 * Chooses the footer DataTemplate for a presenter from a FooterTemplateType value. The templates
 * are plain properties assigned wherever the selector is declared, and SelectTemplate maps enum
 * members to them in a single switch, keeping no state of its own. A null item gives null, any
 * member without a case gives NothingToDo, and a case whose property was never set also yields
 * null.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Themes
{
    public class FooterDataTemplateSelector : DataTemplateSelector
    {
        #region Templates
        /// <summary>
        /// Fallback of SelectTemplate: returned both for FooterTemplateType.NothingToDo and for any
        /// value the switch does not handle, so leaving it unset means unknown values show nothing.
        /// </summary>
        public DataTemplate NothingToDo { get; set; }
        public DataTemplate RecordingAMessageTemplate { get; set; }
        public DataTemplate ReturnHandsetTemplate { get; set; }
        /// <summary>
        /// Reached from FooterTemplateType.ContinueYour, not from a member of the same name.
        /// </summary>
        public DataTemplate GoToContinueTemplate { get; set; }
        /// <summary>
        /// Selected by YourMessageLastStuffPause, while the Resume variant below is selected by
        /// YourMessageLastStuffResume; the switch picks between the pair by the member's Pause or
        /// Resume suffix.
        /// </summary>
        public DataTemplate GoForNextMessageOrNextToPauseTemplate { get; set; }
        public DataTemplate GoForNextMessageOrNextToResumeTemplate { get; set; }
        /// <summary>
        /// Selected by MessagePlayingPause and, for the Resume variant below, by
        /// MessagePlayingResume.
        /// </summary>
        public DataTemplate PressGoToContinueOrNextToPauseTemplate { get; set; }
        public DataTemplate PressGoToContinueOrNextToResumeTemplate { get; set; }
        public DataTemplate GoForPhoneBookTemplate { get; set; }
        /// <summary>
        /// Selected by FooterTemplateType.ReturnToPhoneBook.
        /// </summary>
        public DataTemplate GoToReturnToPhoneBookTemplate { get; set; }
        #region NewMessage Templates

        /// <summary>
        /// Most templates in this group are returned by the enum member of the same stem; the
        /// exceptions are the leave and return pairs, which come from
        /// LeaveNewMessage/LeaveNewMessageResume and
        /// ReturnToPhonebookPause/ReturnToPhonebookResume.
        /// </summary>
        public DataTemplate YourNewMessageTemplate { get; set; }
        public DataTemplate NewMessagesTemplate { get; set; }
        public DataTemplate FirstNewMessageTemplate { get; set; }
        public DataTemplate NextNewMessageTemplate { get; set; }
        public DataTemplate GoToLeaveNewMessageOrPauseTemplate { get; set; }
        public DataTemplate GoToLeaveNewMessageOrResumeTemplate { get; set; }
        public DataTemplate ReturnToPhonebookOrPauseTemplate { get; set; }
        public DataTemplate ReturnToPhonebookOrResumeTemplate { get; set; }
        public DataTemplate NextMessageTemplate { get; set; }
        public DataTemplate PressGoOrNextToPauseTemplate { get; set; }
        public DataTemplate PressGoOrNextToResumeTemplate { get; set; }
        #endregion NewMessage Templates

        #region MessageWithMemoryAlbums

        /// <summary>
        /// Three alternatives for the phone book user list, picked by PhoneBookUsersGoOnly,
        /// PhoneBookUsersNextOnly or PhoneBookUsersGoAndNext.
        /// </summary>
        public DataTemplate PhoneBookUsersGoOnlyTemplate { get; set; }
        public DataTemplate PhoneBookUsersNextOnlyTemplate { get; set; }
        public DataTemplate PhoneBookUsersGoAndNextTemplate { get; set; }
        public DataTemplate PressForMemoryAlbumsTemplate { get; set; }
        public DataTemplate SendMessageToUserTemplate { get; set; }
        public DataTemplate MessageAndMemoryAlbumsTemplate { get; set; }

        #endregion MessageWithMemoryAlbums

        #region MemoryAlbum Templates

        public DataTemplate MemoryAlbumsSelectionTemplate { get; set; }
        public DataTemplate MemoryAlbumItemTemplate { get; set; }
        public DataTemplate MemoryAlbumItemPauseTemplate { get; set; }
        public DataTemplate MemoryAlbumItemResumeTemplate { get; set; }
        /// <summary>
        /// Returned for LeaveNewMessageSimple, unlike the pause and resume variants above, which
        /// come from LeaveNewMessage and LeaveNewMessageResume.
        /// </summary>
        public DataTemplate GoToLeaveNewMessageTemplate { get; set; }
        public DataTemplate PressNextToLeavePhoneBookTemplate { get; set; }
        public DataTemplate GoForThisPersonOrExitTemplate { get; set; }
        public DataTemplate GoForThisPersonOrMemoryAlbumsTemplate { get; set; }
        public DataTemplate MemoryAlbumsSelectionWithExitTemplate { get; set; }
        /// <summary>
        /// This trio mirrors the item trio above and is selected by MemoryAlbumLastItemTemplate,
        /// MemoryAlbumLastItemPause and MemoryAlbumLastItemResume.
        /// </summary>
        public DataTemplate MemoryAlbumLastItemTemplate { get; set; }
        public DataTemplate MemoryAlbumLastItemPauseTemplate { get; set; }
        public DataTemplate MemoryAlbumLastItemResumeTemplate { get; set; }

        #endregion Memory Album Templates

        #endregion Templates

        /// <summary>
        /// The item must be a boxed FooterTemplateType; a non-null object of another type, such as
        /// a string, makes the unboxing cast throw InvalidCastException.
        /// </summary>
        public override DataTemplate SelectTemplate(object footerViewType, DependencyObject container)
        {
            // A null item yields no template at all, unlike an unmatched value, which falls back
            // to NothingToDo.
            if (footerViewType == null) return null;
            FooterTemplateType type = (FooterTemplateType)footerViewType;

            switch (type)
            {
                case FooterTemplateType.NothingToDo:
                    return NothingToDo;

                case FooterTemplateType.GoForPhoneBook:
                    return GoForPhoneBookTemplate;

                #region NewMessage Templates

                case FooterTemplateType.NewMessages:
                    return NewMessagesTemplate;
                case FooterTemplateType.YourNewMessage:
                    return YourNewMessageTemplate;
                case FooterTemplateType.FirstNewMessage:
                    return FirstNewMessageTemplate;
                case FooterTemplateType.NextNewMessage:
                    return NextNewMessageTemplate;
                case FooterTemplateType.LeaveNewMessage:
                    // LeaveNewMessage maps to the "or pause" template; its resume counterpart is
                    // the separate LeaveNewMessageResume member.
                    return GoToLeaveNewMessageOrPauseTemplate;
                case FooterTemplateType.LeaveNewMessageResume:
                    return GoToLeaveNewMessageOrResumeTemplate;
                // Pause and Resume members come in pairs, and since the selector remembers
                // nothing, the bound value itself has to move between them for the footer to swap
                // templates.
                case FooterTemplateType.YourMessageLastStuffPause:
                    return GoForNextMessageOrNextToPauseTemplate;
                case FooterTemplateType.YourMessageLastStuffResume:
                    return GoForNextMessageOrNextToResumeTemplate;
                case FooterTemplateType.MessagePlayingPause:
                    return PressGoToContinueOrNextToPauseTemplate;
                case FooterTemplateType.MessagePlayingResume:
                    return PressGoToContinueOrNextToResumeTemplate;
                case FooterTemplateType.NextMessage:
                    return NextMessageTemplate;
                case FooterTemplateType.PressGoOrNextToPause:
                    return PressGoOrNextToPauseTemplate;
                case FooterTemplateType.PressGoOrNextToResume:
                    return PressGoOrNextToResumeTemplate;

                #endregion NewMessage Templates

                #region MessageWithMemoryAlbums Templates

                case FooterTemplateType.MessageAndMemoryAlbums:
                    return MessageAndMemoryAlbumsTemplate;
                case FooterTemplateType.SendMessageToUser:
                    return SendMessageToUserTemplate;
                case FooterTemplateType.ReturnToPhoneBook:
                    return GoToReturnToPhoneBookTemplate;
                case FooterTemplateType.ReturnToPhonebookPause:
                    return ReturnToPhonebookOrPauseTemplate;
                case FooterTemplateType.ReturnToPhonebookResume:
                    return ReturnToPhonebookOrResumeTemplate;
                // LeaveNewMessageSimple is the only member mapped to GoToLeaveNewMessageTemplate.
                case FooterTemplateType.LeaveNewMessageSimple:
                    return GoToLeaveNewMessageTemplate;
                #endregion MessageWithMemoryAlbums Templates

                case FooterTemplateType.RecordingAMessage:
                    return RecordingAMessageTemplate;

                case FooterTemplateType.ReturnHandset:
                    return ReturnHandsetTemplate;

                case FooterTemplateType.PhoneBookUsersGoOnly:
                    return PhoneBookUsersGoOnlyTemplate;
                case FooterTemplateType.PressNextToLeavePhoneBook:
                    return PressNextToLeavePhoneBookTemplate;
                case FooterTemplateType.PressForMemoryAlbums:
                    return PressForMemoryAlbumsTemplate;

                #region MemoryAlbum template

                case FooterTemplateType.PhoneBookUsersNextOnly:
                    return PhoneBookUsersNextOnlyTemplate;
                case FooterTemplateType.PhoneBookUsersGoAndNext:
                    return PhoneBookUsersGoAndNextTemplate;
                case FooterTemplateType.GoForThisPersonOrExit:
                    return GoForThisPersonOrExitTemplate;
                case FooterTemplateType.GoForThisPersonOrMemoryAlbums:
                    return GoForThisPersonOrMemoryAlbumsTemplate;
                case FooterTemplateType.MemoryAlbumsSelection:
                    return MemoryAlbumsSelectionTemplate;
                // In these cases the enum member names already end in Template and match the
                // property names exactly.
                case FooterTemplateType.MemoryAlbumItemTemplate:
                    return MemoryAlbumItemTemplate;
                case FooterTemplateType.MemoryAlbumItemPause:
                    return MemoryAlbumItemPauseTemplate;
                case FooterTemplateType.MemoryAlbumItemResume:
                    return MemoryAlbumItemResumeTemplate;
                case FooterTemplateType.MemoryAlbumsSelectionWithExit:
                    return MemoryAlbumsSelectionWithExitTemplate;
                case FooterTemplateType.MemoryAlbumLastItemTemplate:
                    return MemoryAlbumLastItemTemplate;
                case FooterTemplateType.MemoryAlbumLastItemPause:
                    return MemoryAlbumLastItemPauseTemplate;
                case FooterTemplateType.MemoryAlbumLastItemResume:
                    return MemoryAlbumLastItemResumeTemplate;
                // ContinueYour sits in this block but returns GoToContinueTemplate, which no other
                // member selects.
                case FooterTemplateType.ContinueYour:
                    return GoToContinueTemplate;

                    #endregion MemoryAlbum template
            }

            // Reached for any value with no case above; for example a boxed
            // (FooterTemplateType)999 returns NothingToDo.
            return NothingToDo;
        }
    }
}
