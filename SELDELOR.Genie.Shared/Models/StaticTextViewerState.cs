/*
 * A static text sequence: pages in order, the current index, and the display state to go to
 * afterwards.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    public class StaticTextViewerState
    {
        public List<StaticTextAndHeaderState> TextTypes { get; set; } = new List<StaticTextAndHeaderState>();
        public DisplayStateType NextDisplayStateType { get; set; }
        public int CurrentIndex { get; set; }
    }
}
