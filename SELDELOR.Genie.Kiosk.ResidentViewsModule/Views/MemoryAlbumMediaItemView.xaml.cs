/*
 * Code-behind for the memory album media item view, which only loads its XAML markup on
 * construction.
 */
using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
    /// <summary>
    /// Interaction logic for MemoryAlbumMediaItemView.xaml
    /// </summary>
    public partial class MemoryAlbumMediaItemView : UserControl
    {
        public MemoryAlbumMediaItemView()
        {
            InitializeComponent();
      
        }
    }
}
