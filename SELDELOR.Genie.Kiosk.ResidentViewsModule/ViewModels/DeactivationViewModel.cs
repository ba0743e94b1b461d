/*
 * View model for the deactivation view, named by the ViewName constant. Prism sets IsActive, which
 * runs the Activated or DeActivated hook. ReActivate refreshes the display state through the base
 * class and then runs Activated again.
 */
using SELDELOR.Genie.Kiosk.Shared;
using Prism;
using Prism.Regions;
using System;
using System.Windows;
using System.Windows.Threading;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
   class DeactivationViewModel : ResidentViewModelBase, IView, IActiveAware
   {
      public const string ViewName = "DeactivationView";


      private bool _isActive;

      public DeactivationViewModel(IRegionManager regionManager) : base(regionManager)
      {

      }
      
      public bool IsActive
      {
         get { return _isActive; }
         set
         {
            // The hook runs before the field is stored, so inside Activated or DeActivated,
            // IsActive still returns the previous value.
            if (value) Activated();
            else DeActivated();
            _isActive = value;
         }
      }

      public event EventHandler IsActiveChanged
      {
         add { }
         remove { }
      }

      public string Name
      {
         get { return ViewName; }
         
         }

      public bool Active
      {
         get { return IsActive; }       
      }

      public void Activated()
      {
          
      }

      public void ReActivate()
      {
         RefreshDisplayState();
         Activated();
      }

      public void DeActivated()
      {
          
      }
   }
}
