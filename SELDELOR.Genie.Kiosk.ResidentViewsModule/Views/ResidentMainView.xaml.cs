/*
 * Code-behind for the main resident view. Its only code loads the XAML markup through
 * InitializeComponent, which leaves layout and bindings to the markup.
 */
using System.Windows;
using System.Windows.Controls;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
   /// <summary>
   /// Interaction logic for ResidentMainView.xaml
   /// </summary> 
   public partial class ResidentMainView : UserControl
   {
       public ResidentMainView()
      {
         InitializeComponent();
      }     
   }
}
