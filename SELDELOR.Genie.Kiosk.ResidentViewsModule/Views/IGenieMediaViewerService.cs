using System;
using System.Threading.Tasks;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// The media viewport's player, handed to its view model when the view has loaded.
    /// </summary>
    public interface IGenieMediaViewerService
    {
        Task Open(Uri uri);

        Task Play();

        Task Stop();

        Task Pause();
    }
}
