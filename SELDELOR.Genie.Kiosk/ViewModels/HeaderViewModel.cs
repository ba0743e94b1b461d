/*
 * Sets HeaderViewContent from the display state when activated: 2 for Sleep, and 0 for Active and
 * every other state.
 */
using System;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.Shared.Helpers;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Commands;
using Prism.Regions;


namespace SELDELOR.Genie.Kiosk.ViewModels
{
    public class HeaderViewModel : GenieViewModelBase, IView, IActiveAware
    {
        public const string ViewName = "HeaderView";

        private int _headerViewContent;
        private bool _isActive;
       
        public HeaderViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }
        

        /// <summary>
        /// Activated only ever assigns 0 or 2.
        /// </summary>
        public int HeaderViewContent
        {
            get => _headerViewContent;
            set => SetProperty(ref _headerViewContent, value);
        }

        /// <summary>
        /// Setting it to true recomputes the content, and setting it to false calls the empty
        /// DeActivated.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value)
                {
                    Activated();
                }
                else
                {
                    DeActivated();
                }
                _isActive = value;
            }
        }

        public event EventHandler IsActiveChanged;

        public string Name => ViewName;

        public bool Active => IsActive;

        public void Activated()
        {
            // Reset first so every state starts from 0.
            HeaderViewContent = 0;
            switch (DisplayState.State)
            {
                case DisplayStateType.Sleep:
                    HeaderViewContent = 2;
                    break;
                case DisplayStateType.Active:
                    HeaderViewContent = 0;
                    break;

                default:
                    HeaderViewContent = 0;
                    break;
            }
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public void DeActivated()
        {
        }
    }
}
