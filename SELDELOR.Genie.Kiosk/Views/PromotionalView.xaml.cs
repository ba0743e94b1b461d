/*
 * Plays promotional media through the FFME element mediaPlayer. Explicit IPromotionalService
 * members await the player's own Open, Play, Pause and Stop, so the view model reaches the player
 * only through that interface.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// Interaction logic for PromotionalView.xaml
    /// </summary>
    public partial class PromotionalView : UserControl, IPromotionalService
    {
        public PromotionalView()
        { InitializeComponent(); }

        async Task IPromotionalService.Open(System.Uri uri)
        { await mediaPlayer.Open(uri); }

        async Task IPromotionalService.Play()
        { await mediaPlayer.Play(); }

        async Task IPromotionalService.Stop()
        {
            // Stop is skipped when the player is already stopped.
            if (mediaPlayer.MediaState != MediaPlaybackState.Stop)
            { await mediaPlayer.Stop(); }
        }

        async Task IPromotionalService.Pause()
        { await mediaPlayer.Pause(); }
    }
}
