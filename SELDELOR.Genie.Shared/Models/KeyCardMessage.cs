namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// Controller to state machine: the key card slot (State true = inserted).
    /// </summary>
    public class KeyCardMessage
    {
        public int Value { get; set; }
        public bool State { get; set; }
        public bool IsManager { get; set; }
    }
}
