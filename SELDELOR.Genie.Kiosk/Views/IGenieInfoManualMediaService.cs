using System;
using System.Threading.Tasks;

namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// The manual item view's media player, handed to its view model when the view has loaded.
    /// </summary>
    public interface IGenieInfoManualMediaService
    {
        Task Open(Uri uri);

        Task Play();

        Task Stop();
    }
}
