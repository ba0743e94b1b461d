namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// Maps a physical panel button to the action the kiosk's configuration gives it.
    /// </summary>
    public class KioskButtonActionState
    {
        public int ButtonId { get; set; }
        public int ButtonActionId { get; set; }
    }
}
