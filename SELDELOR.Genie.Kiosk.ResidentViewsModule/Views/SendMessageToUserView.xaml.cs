/*
 * Code-behind for the send message view; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// Interaction logic for SendMessageToUserView.xaml
    /// </summary>
    public partial class SendMessageToUserView : UserControl
    {
        public SendMessageToUserView()
        {
            InitializeComponent();
        }
    }
}
