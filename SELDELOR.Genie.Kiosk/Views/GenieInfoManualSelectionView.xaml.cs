/*
 * Code-behind of the manual selection view; it only loads its XAML and has no logic of its own.
 */
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// Interaction logic for GenieInfoManualSelectionView.xaml
    /// </summary>
    public partial class GenieInfoManualSelectionView : UserControl
    {
        public GenieInfoManualSelectionView()
        {
            InitializeComponent();
        }
    }
}
