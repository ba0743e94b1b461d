using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.WPFCarouselControl
{
    /// <summary>
    /// A row of items (ItemsSource) of which one is selected (SelectedItem, two-way by default).
    /// The kiosk's buttons move the selection, so the control takes no input of its own.
    /// </summary>
    public class CarouselControl : ListBox
    {
        public CarouselControl()
        {
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Selects the next item, after the last the first; SelectedItem has changed when this
        /// returns.
        /// </summary>
        public void RotateLeft()
        {
            if (Items.Count == 0) return;
            SelectedIndex = (SelectedIndex + 1) % Items.Count;
        }
    }
}
