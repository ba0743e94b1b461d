/*
 * One page of a static text sequence: its header, its text type and the ShowHiResidentName flag.
 */
namespace SELDELOR.Genie.Shared.Models
{
    public class StaticTextAndHeaderState
    {
        public DisplayStateType HeaderType { get; set; }
        public StaticTextType StaticText { get; set; }
        public bool ShowHiResidentName { get; set; }
    }
}
