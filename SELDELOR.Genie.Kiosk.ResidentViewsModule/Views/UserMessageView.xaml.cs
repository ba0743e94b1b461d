/*
 * Code-behind for the user message view, whose constructor does nothing beyond loading its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// Interaction logic for UserMessageView.xaml
    /// </summary>
    public partial class UserMessageView : UserControl
    {
        public UserMessageView()
        {
            InitializeComponent();
            
        }
    }
}
