/*
 * Code-behind for the memory albums view; the constructor only loads the XAML markup, nothing
 * else.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// Interaction logic for MemoryAlbumsView.xaml
    /// </summary>
    public partial class MemoryAlbumsView : UserControl
    {
        public MemoryAlbumsView()
        {
            InitializeComponent();
        }
    }
}
