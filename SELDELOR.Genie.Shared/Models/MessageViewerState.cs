/*
 * Message viewer position: the ids to step through in order, set together with
 * PreviousDisplayState by the opening handler, plus the selected id and its media status.
 */
using System.Collections.Generic;
using SELDELOR.Genie.Shared;

namespace SELDELOR.Genie.Shared.Models
{
    public class MessageViewerState
    {
        public int SelectedMessageId { get; set; }
        public List<int> OrderedMessageIds { get; set; } = new List<int>();
        public DisplayStateType PreviousDisplayState { get; set; }
        public bool AskToReplayMedia { get; set; }
        public MediaStatusType SelectedMessageMediaStatus { get; set; }
    }
}
