namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// Display to state machine: the display is (not) listening for display states.
    /// </summary>
    public class DisplayMessage
    {
        public bool IsActive { get; set; }
        public string DisplayVersion { get; set; }
    }
}
