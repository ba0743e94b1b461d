/*
 * The activated resident: identity, key card, language, picture, messages and users, plus the
 * sub-states that each handler rewrites while the resident is in session.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// The activated resident. A new instance has its viewers, phone book and summary created.
    /// </summary>
    public class ResidentState
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DearName { get; set; }
        public int KeyCardId { get; set; }
        public string LanguageCode { get; set; }
        public string ResidentPictureFileName { get; set; }
        public bool MashGoMode { get; set; }
        public List<ResidentMessageState> Messages { get; set; } = new List<ResidentMessageState>();
        /// <summary>
        /// PhoneBookHandler takes its selected contact from the first user here with IsSelected
        /// set.
        /// </summary>
        public List<ResidentUserState> Users { get; set; } = new List<ResidentUserState>();
        /// <summary>
        /// The order of these ids is the phone book's order; PhoneBookHandler builds one contact
        /// per id and marks a contact available only when a matching user is in Users.
        /// </summary>
        public List<string> PhoneBookUserIds { get; set; } = new List<string>();
        public MemoryAlbumCollectionState MemoryAlbumCollection { get; set; } = new MemoryAlbumCollectionState();
        public PhoneBookState PhoneBook { get; set; } = new PhoneBookState();
        public NewMessagesSummaryState NewMessagesSummary { get; set; } = new NewMessagesSummaryState();
        public StaticTextViewerState StaticTextViewer { get; set; } = new StaticTextViewerState();
        public MessageViewerState MessageViewer { get; set; } = new MessageViewerState();
        public SendMessageToUserState SendMessageToUser { get; set; } = new SendMessageToUserState();
    }
}
