using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.Kiosk.ViewModels
{
    /// <summary>
    /// Shows the views of each display state that the state machine service sends.
    /// </summary>
    public interface IGenieViewManager
    {
        void ChangeState(IGenieDisplayState nextState);
    }
}
