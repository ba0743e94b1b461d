using System.Windows.Controls;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
   /// <summary>
   /// Interaction logic for FooterView.xaml
   /// </summary>
   public partial class FooterView : UserControl
   {
      public FooterView()
      {
         // This only loads the XAML; the view has no code-behind logic.
         InitializeComponent();
      }
   }
}
