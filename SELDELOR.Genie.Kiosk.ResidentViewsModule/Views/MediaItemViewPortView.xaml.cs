/*
 * Hosts an FFME media element named mediaPlayer and serves IGenieMediaViewerService by forwarding
 * Open, Play, Stop and Pause to it and awaiting each call. These are explicit interface
 * implementations, so callers reach them only through the interface type.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// Interaction logic for MediaItemViewPortView.xaml
    /// </summary>
    public partial class MediaItemViewPortView : UserControl, IGenieMediaViewerService
    {


        public MediaItemViewPortView()
        {
            InitializeComponent();

        }

        async Task IGenieMediaViewerService.Open(Uri uri)
        {

            await mediaPlayer.Open(uri);
        }

        async Task IGenieMediaViewerService.Play()
        {

            await mediaPlayer.Play();
        }

        async Task IGenieMediaViewerService.Stop()
        {
            if (mediaPlayer.MediaState != MediaPlaybackState.Stop)
            {
                // The position is reset to zero first, and both steps are skipped when the player
                // is already stopped.
                mediaPlayer.Position = new TimeSpan(0);
                await mediaPlayer.Stop();
            }
        }

        async Task IGenieMediaViewerService.Pause()
        {
            // Pausing is skipped while stopped, so a stopped player stays stopped.
            if (mediaPlayer.MediaState != MediaPlaybackState.Stop)
            {

                await mediaPlayer.Pause();

            }
        }

        private void mediaPlayer_MediaFailed(object sender, Unosquare.FFME.Common.MediaFailedEventArgs e)
        {
        }

    }
}
