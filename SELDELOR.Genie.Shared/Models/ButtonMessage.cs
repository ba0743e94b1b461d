namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// Controller to state machine: a panel button (IsPhone: the handset; State true = down).
    /// </summary>
    public class ButtonMessage
    {
        public int ButtonId { get; set; }
        public bool State { get; set; }
        public bool IsPhone { get; set; }
    }
}
