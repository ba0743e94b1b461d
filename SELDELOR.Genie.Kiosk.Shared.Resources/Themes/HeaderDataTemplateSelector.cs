/*
 * Chooses the header DataTemplate from a HeaderTemplateType value by switching over ten template
 * properties that are assigned where the selector is declared. A null item returns null, and a
 * value with no case returns PlaceholderTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.Shared.Resources.Themes
{
    public class HeaderDataTemplateSelector : DataTemplateSelector
    {
        #region Templates
        /// <summary>
        /// Doubles as the fallback, so it is shown both for Placeholder and for unmatched values.
        /// </summary>
        public DataTemplate PlaceholderTemplate { get; set; }
        public DataTemplate WelcomeTemplate { get; set; }
        public DataTemplate NewMessagesTemplate { get; set; }
        public DataTemplate PhoneBookTemplate { get; set; }
        public DataTemplate SendMessageToUserTemplate { get; set; }
        public DataTemplate MemoryAlbumsTemplate { get; set; }
        public DataTemplate GenieBlueTemplate { get; set; }
        public DataTemplate GeniePinkTemplate { get; set; }
        public DataTemplate GenieYellowTemplate { get; set; }
        public DataTemplate GenieManualsTemplate { get; set; }
        #endregion Templates

        public override DataTemplate SelectTemplate(object headerViewType, DependencyObject container)
        {
            if (headerViewType == null) return null;
            // The item has to be a boxed HeaderTemplateType; another non-null type, such as a
            // string, makes this cast throw.
            HeaderTemplateType type = (HeaderTemplateType)headerViewType;

            switch (type)
            {
                case HeaderTemplateType.Placeholder:
                    return PlaceholderTemplate;

                case HeaderTemplateType.Welcome:
                    return WelcomeTemplate;

                case HeaderTemplateType.NewMessages:
                    return NewMessagesTemplate;

                case HeaderTemplateType.PhoneBook:
                    return PhoneBookTemplate;

                case HeaderTemplateType.SendMessageToUser:
                    return SendMessageToUserTemplate;

                case HeaderTemplateType.MemoryAlbums:
                    return MemoryAlbumsTemplate;

                case HeaderTemplateType.GenieManuals:
                    return GenieManualsTemplate;

                case HeaderTemplateType.GenieBlue:
                    return GenieBlueTemplate;

                case HeaderTemplateType.GeniePink:
                    return GeniePinkTemplate;

                case HeaderTemplateType.GenieYellow:
                    return GenieYellowTemplate;
            }

            // Reached by an enum value with no case, for example an undefined number cast to
            // HeaderTemplateType.
            return PlaceholderTemplate;
        }
    }
}
