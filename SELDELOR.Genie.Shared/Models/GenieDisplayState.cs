/*
 * Concrete display state: key slot and handset status, the last button id, the current state and
 * the state it was handed over from, plus the kiosk and resident sections.
 */
namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// The display state as the display receives it.
    /// </summary>
    public class GenieDisplayState : IGenieDisplayState
    {
        public KeySlotStatusType KeySlotStatus { get; set; }
        public HandsetStatusType HandsetStatus { get; set; }
        public int LastButtonPressedId { get; set; }
        public DisplayStateType TransferredFromHandlerForStateType { get; set; }
        public DisplayStateType State { get; set; }
        public KioskState Kiosk { get; set; }
        public ResidentState Resident { get; set; }
    }
}
