/*
 * Code-behind for the memory albums carousel, serving IMemoryAlbumCarouselService. Each Rotate
 * call forwards to RotateLeft on the carouselMemoryAlbums control declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared;
using Prism.Regions;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
   /// <summary>
   /// Interaction logic for MemoryAlbumsCarouselView.xaml
   /// </summary>
   public partial class MemoryAlbumsCarouselView : UserControl, IMemoryAlbumCarouselService
   {
      public MemoryAlbumsCarouselView()
      {
         InitializeComponent();
         
      }
   
      public void Rotate()
      {
         carouselMemoryAlbums.RotateLeft();
      }
   }
}
