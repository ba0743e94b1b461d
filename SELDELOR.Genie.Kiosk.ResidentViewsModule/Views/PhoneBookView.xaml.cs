/*
 * Code-behind for the phone book view; the constructor only loads its XAML markup, nothing more.
 */
using System.Windows.Controls;
using SELDELOR.Genie.Kiosk.Shared;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.Views
{
   /// <summary>
   /// Interaction logic for PhoneBookView.xaml
   /// </summary>
   public partial class PhoneBookView : UserControl
   {
      public PhoneBookView()
      {
         InitializeComponent();
      }
   }
}
