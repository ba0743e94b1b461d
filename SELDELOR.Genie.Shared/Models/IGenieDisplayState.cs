namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// The kiosk's display state, sent whole from the state machine to the display.
    /// </summary>
    public interface IGenieDisplayState
    {
        KeySlotStatusType KeySlotStatus { get; set; }
        HandsetStatusType HandsetStatus { get; set; }
        int LastButtonPressedId { get; set; }
        DisplayStateType TransferredFromHandlerForStateType { get; set; }
        DisplayStateType State { get; set; }
        KioskState Kiosk { get; set; }
        ResidentState Resident { get; set; }
    }
}
