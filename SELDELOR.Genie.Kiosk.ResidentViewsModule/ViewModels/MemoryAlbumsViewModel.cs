/*
 * Builds the list of memory albums shown to the resident. It takes only albums with a positive
 * CarouselOrder, sorts them by that order and copies each into a display-only MemoryAlbum with a
 * localized item count. Each activation, whether through IsActive or ReActivate, rebuilds the
 * whole list from DisplayState, and nothing is kept between activations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Shared.Models;
using Prism;
using Prism.Commands;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    public class MemoryAlbum
    {
        public string PictureOnCover { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ContentSummaryDescription { get; set; }
        public bool IsSelected { get; set; }
        public bool IsSlideShow { get; set; }
        public bool HasNew { get; set; }
    }


    public class MemoryAlbumsViewModel : ResidentViewModelBase, IView, IActiveAware
    {
        /// <summary>
        /// This value must match 1) the class object name
        /// and 2) the registered name of the views in app.xaml.cs
        /// </summary>
        public const string ViewName = "MemoryAlbumsView";
     
       
        private bool _isActive;
        private System.Collections.ObjectModel.ObservableCollection<MemoryAlbum> _memoryAlbums;

        public MemoryAlbumsViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }

        /// <summary>
        /// Chooses the singular or plural language key: 1 gives "1 " plus the text for "item", 7
        /// gives "7 " plus the text for "items", and 0 also takes the plural form. The word part is
        /// empty when no language definition is loaded.
        /// </summary>
        private static string GetSummaryDescription(int itemCount)
        {
            if (itemCount == 1)
                return "1 " + GetLanguageTextForKey("item");

            return itemCount.ToString().Trim() + " " + GetLanguageTextForKey("items");
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // The handler runs before _isActive changes, so Activated still sees the old
                // value.
                if (value)
                    Activated();
                else
                    DeActivated();
                _isActive = value;
            }
        }
        public event EventHandler IsActiveChanged
        {
            add { }
            remove { }
        }

        public string Name => ViewName;
        public bool Active => IsActive;

        public void Activated()
        {
            RequestHandsetDownText = GetLanguageTextForKey("PutHandsetDown");
            RequestHandsetDown = DisplayState.Kiosk.RequestHandsetDown;

            // Albums with CarouselOrder 0 or below are left out; for orders 3, 0 and 1 the list
            // holds the albums ordered 1, then 3.
            var albums = DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums
                .Where(ma => ma.CarouselOrder > 0).OrderBy(ma => ma.CarouselOrder).ToList();
            // Assigning a new collection lets SetProperty notify bindings of the replaced
            // instance; the albums are then added to that new instance.
            MemoryAlbums = new System.Collections.ObjectModel.ObservableCollection<MemoryAlbum>();
            MemoryAlbums.AddRange(albums
                .Select(ma =>
                    new MemoryAlbum()
                    {
                        Name = ma.Name,
                        Description = ma.Description,
                        PictureOnCover = ma.CoverPictureBlobName,
                        ContentSummaryDescription = GetSummaryDescription(ma.AlbumMediaItems.Count),
                        IsSelected = ma.IsSelected,
                        IsSlideShow = ma.IsSlideShow,
                        HasNew = ma.AlbumMediaItems.Any(x => x.IsNew)
                    }).ToList()
            );
        }

        public void ReActivate()
        {
            RefreshDisplayState();
            Activated();
        }

        public void DeActivated()
        {
        }

        public System.Collections.ObjectModel.ObservableCollection<MemoryAlbum> MemoryAlbums
        {
            get => _memoryAlbums;
            set => SetProperty(ref _memoryAlbums, value);
        }
    }
}
