/*
 * Code-behind of the resident selection view; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ManagerViewsModule.Views
{
    /// <summary>
    /// Interaction logic for ResidentSelectionView.xaml
    /// </summary>
    public partial class ResidentSelectionView : UserControl
    {
        public ResidentSelectionView()
        {
            InitializeComponent();
        }
    }
}
