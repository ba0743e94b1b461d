namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// State machine to controller: whether the state machine handles panel events.
    /// </summary>
    public class SmsMessage
    {
        public bool IsReady { get; set; }
    }
}
