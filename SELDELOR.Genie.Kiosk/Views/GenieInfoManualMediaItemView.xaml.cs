/*
 * Plays a manual's media through the FFME element mediaPlayer. The view implements
 * IGenieInfoManualMediaService explicitly, so its view model reaches Open, Play and Stop only
 * through that interface.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// Interaction logic for GenieInfoManualMediaItemView.xaml
    /// </summary>
    public partial class GenieInfoManualMediaItemView : UserControl, IGenieInfoManualMediaService
    {
        public GenieInfoManualMediaItemView()
        { InitializeComponent(); }

        async Task IGenieInfoManualMediaService.Open(System.Uri uri)
        { await mediaPlayer.Open(uri); }

        async Task IGenieInfoManualMediaService.Play()
        { await mediaPlayer.Play(); }

        async Task IGenieInfoManualMediaService.Stop()
        {
            // Stop is skipped when the player already reports MediaPlaybackState.Stop, so a
            // repeated Stop does nothing.
            if (mediaPlayer.MediaState != MediaPlaybackState.Stop)
            { await mediaPlayer.Stop(); }
        }
    }
}
