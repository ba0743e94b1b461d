using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// Interaction logic for GenieInfoManualCarouselView.xaml
    /// </summary>
    public partial class GenieInfoManualCarouselView : UserControl, IGenieInfoManualCarouselService
    {
        public GenieInfoManualCarouselView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects the next manual, after the last the first; the selection reaches the view model
        /// through its two-way binding before this returns.
        /// </summary>
        public void Rotate()
        {
            if (manualList.Items.Count == 0) return;
            manualList.SelectedIndex = (manualList.SelectedIndex + 1) % manualList.Items.Count;
        }
    }
}
