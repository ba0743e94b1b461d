/*
 * Exposes the view's FFME media player as an IAmbientMediaService by forwarding open, play and
 * stop to it.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using SELDELOR.Genie.Shared.Helpers;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.Views
{
/// <summary>
/// Interaction logic for AmbientView.xaml
/// </summary>
public partial class AmbientView : UserControl, IAmbientMediaService
    {
        public AmbientView()
        { InitializeComponent();  }
        
        async Task IAmbientMediaService.Open(System.Uri uri)
        { await mediaPlayer.Open(uri); }

        async Task IAmbientMediaService.Play()
        { await mediaPlayer.Play(); }

        async Task IAmbientMediaService.Stop()
        {
            // Stop is skipped when the player is already stopped.
            if (mediaPlayer.MediaState != MediaPlaybackState.Stop)
            { await mediaPlayer.Stop(); }
        }
    }
}
