/*
 * Builds the manual list for the selection screen from the kiosk's GenieManualMedia. On activation
 * it keeps the entries with a positive Order, sorts them by Order, and copies them into an
 * observable collection. It then raises HasManuals and NoManuals. A pending resident activation or
 * unrecognized-key message starts the informational message timer instead, and the list is left as
 * it was. Activation runs both on navigation and when IsActive is set.
 */
using System.Collections.ObjectModel;
using System.Linq;
using SELDELOR.Genie.Kiosk.Shared;
using Prism.Regions;
using System;
using System.Collections.Generic;
using SELDELOR.Genie.Shared;
using SELDELOR.Genie.Shared.Models;
using Prism.Commands;


namespace SELDELOR.Genie.Kiosk.ViewModels
{
    public class ListOfManuals : ObservableCollection<GenieInfoManual>
    {}

    /// <summary>
    /// Row model for the list. Activated does not fill CoverBlobUrl, and ContentBlobUrl receives
    /// the blob name.
    /// </summary>
    public class GenieInfoManual
    {
        public int Id { get; set; }
        public string ContentType { get; set; }
        public string ContentBlobUrl { get; set; }
        public string CoverBlobUrl { get; set; }
        public bool IsSelected { get; set; }
    }


    public class GenieInfoManualSelectionViewModel: GenieViewModelBase, IView, INavigationAware
    {
        public const string ViewName = "GenieInfoManualSelectionView";
        private ListOfManuals _listOfManuals;
        private bool _isActive;

        public GenieInfoManualSelectionViewModel(IRegionManager regionManager): base(regionManager)
        {
            _listOfManuals = new ListOfManuals();
        }

        public ListOfManuals ManualList
        {
            get => _listOfManuals;
            set => SetProperty(ref _listOfManuals, value);
        }

        /// <summary>
        /// Computed, so Activated raises both flags after refilling.
        /// </summary>
        public bool HasManuals => ManualList.Count > 0;
        public bool NoManuals => !HasManuals;

        public string Name => ViewName;

        public bool Active => IsActive;

        public void Activated()
        {
            if (ResidentActivationInProgress || ShowUnRecognizedKeyMessage)
            {
                StartInformationalMessageTimer();
                return;
            }

            // Cleared in place, so the bound collection instance stays the same.
            ManualList.Clear();

            // An Order of 0 or below hides the manual. Example: Orders 2, 0, 1 give the list 1, 2.
            var manuals = DisplayState.Kiosk.GenieManualMedia
                .Where(m => m.Order > 0)
                .OrderBy(m => m.Order)
                .ToList();

            ManualList.AddRange(manuals.Select(ma => new GenieInfoManual
            {
                ContentBlobUrl = ma.BlobName,
                ContentType = ma.ContentType,
                Id = ma.Id,
                IsSelected = ma.IsSelected
            }).ToList());

            RaisePropertyChanged(nameof(HasManuals));
            RaisePropertyChanged(nameof(NoManuals));
        }

        public void DeActivated()
        {
            StopInformationalMessageTimer();
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        /// <summary>
        /// The setter calls Activated or DeActivated on every set, even when the value is
        /// unchanged, and stores the value afterwards.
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
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ReActivate();
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            DeActivated();
        }
    }
}
