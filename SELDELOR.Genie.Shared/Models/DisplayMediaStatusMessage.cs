using SELDELOR.Genie.Shared;

namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// Display to state machine: the status of the media on screen.
    /// </summary>
    public class DisplayMediaStatusMessage
    {
        public MediaStatusType Status { get; set; }
        public object MediaStatusData { get; set; }
    }
}
