using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// Interaction logic for StaticTextView.xaml
    /// </summary>
    public partial class StaticTextView : UserControl
    {
        public StaticTextView()
        {
            // This only loads the XAML; the view has no code-behind logic.
            InitializeComponent();
        }
    }
}
