/*
 * Code-behind for the deactivation view; its constructor only loads the XAML markup and adds no
 * logic.
 */
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
   /// <summary>
   /// Interaction logic for DeactivationView.xaml
   /// </summary>
   public partial class DeactivationView : UserControl
   {
      public DeactivationView()
      {
         InitializeComponent();

        
      }




   }


}
