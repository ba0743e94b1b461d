using System;
using System.Threading.Tasks;

namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// The promotional view's media player, handed to its view model when the view has loaded.
    /// </summary>
    public interface IPromotionalService
    {
        Task Open(Uri uri);

        Task Play();

        Task Stop();

        Task Pause();
    }
}
