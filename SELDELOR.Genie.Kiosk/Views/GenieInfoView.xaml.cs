using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// Interaction logic for GenieInfoView.xaml
    /// </summary>
    public partial class GenieInfoView : UserControl
    {
        public GenieInfoView()
        {
            InitializeComponent();
        }
    }
}
