/*
 * Code-behind that only loads the view's XAML; InitializeComponent must run before any of its
 * controls exist.
 */
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ManagerViewsModule.Views
{
    /// <summary>
    /// Interaction logic for ManagerMainView.xaml
    /// </summary>
    public partial class ManagerMainView : UserControl
    {
        public ManagerMainView()
        {
            InitializeComponent();
        }
    }
}
