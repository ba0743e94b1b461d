/*
 * Code-behind for the new message summary view; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// Interaction logic for NewMessageSummaryView.xaml
    /// </summary>
    public partial class NewMessageSummaryView : UserControl
    {
        public NewMessageSummaryView()
        {
            InitializeComponent();
        }
    }
}
