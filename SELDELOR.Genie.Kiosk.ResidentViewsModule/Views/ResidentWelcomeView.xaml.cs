/*
 * Code-behind for the resident welcome view, whose constructor does nothing beyond loading its
 * XAML markup.
 */
using System.Windows.Controls;
using SELDELOR.Genie.Kiosk.Shared;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
   /// <summary>
   /// Interaction logic for ResidentWelcomeView.xaml
   /// </summary>
   public partial class ResidentWelcomeView : UserControl
   {
      public ResidentWelcomeView()
      {
         InitializeComponent();
      }
   }


}
