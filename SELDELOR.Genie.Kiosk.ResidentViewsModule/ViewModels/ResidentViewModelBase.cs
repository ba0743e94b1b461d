/*
 * Common base for the resident kiosk view models. It offers display-state helpers shared by the
 * resident views, swaps views inside Prism regions by reusing a live view through ReActivate or
 * replacing it, and loads the resident's language definition from an embedded XML resource into
 * the shared LanguageCommonViewModel. GetLanguageTextForKey reads whatever definition was last
 * installed, so texts follow the resident's language only after SetResidentViewLanguage has run.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using SELDELOR.Genie.Shared.Models;
using Prism.Regions;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.Shared.Resources;
using SELDELOR.Genie.Kiosk.Shared.Resources.Language;

// ReSharper disable AssignNullToNotNullAttribute

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule.ViewModels
{
    public class ResidentViewModelBase : GenieViewModelBase
    {
        /// <summary>
        /// Holds the most recently loaded resident language definition, which is also handed to
        /// LanguageCommonViewModel.Current.
        /// </summary>
        private UILanguageDefn ResidentLanguage { get; set; }
        private bool _isImpersonating;

        /// <summary>
        /// Code of the language last loaded successfully; it is compared case-insensitively with
        /// the resident's code so an unchanged language is not loaded again.
        /// </summary>
        private string _currentResidentLanguageCode;

        protected ResidentViewModelBase(IRegionManager regionManager) : base(regionManager)
        {
        }

        public bool IsOffline => KioskIsOffline;

        /// <summary>
        /// IsOffline follows KioskIsOffline, so its bindings are told when that changes.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName == nameof(KioskIsOffline))
                RaisePropertyChanged(nameof(IsOffline));
        }

        public bool IsImpersonating
        {
            get => _isImpersonating;
            set => SetProperty(ref _isImpersonating, value);
        }

        /// <summary>
        /// Only the first active view of the region is told to deactivate, and only when its
        /// DataContext implements IView; a missing region or one with no active view is left
        /// untouched.
        /// </summary>
        protected void DeActivateMediaViewPortView(string regionName)
        {
            if (!RegionManager.Regions.ContainsRegionWithName(regionName))
                return;

            var contentRegion = RegionManager.Regions[regionName];
            if (!contentRegion.ActiveViews.Any())
                return;

            var activeResidentView = contentRegion.ActiveViews.First();

            ((activeResidentView as FrameworkElement)?.DataContext as IView)?.DeActivated();
        }

        /// <summary>
        /// Activates a View within a region.
        /// </summary>
        /// <param name="regionName">The name of the Prism region defined in the parent view.</param>
        /// <param name="viewToActivate">View requested to display.</param>
        protected void ActivateMediaViewPortView(string regionName, Type viewToActivate)
        {
            if (!RegionManager.Regions.ContainsRegionWithName(regionName))
                return;

            var contentRegion = RegionManager.Regions[regionName];

            // An empty region shows the view it already holds; one that holds none gets the view
            // registered, and Prism creates and shows it.
            if (!contentRegion.ActiveViews.Any())
            {
                var heldView = contentRegion.Views.FirstOrDefault(v => v.GetType() == viewToActivate);
                if (heldView != null)
                    contentRegion.Activate(heldView);
                else
                    RegionManager.RegisterViewWithRegion(regionName, viewToActivate);
                return;
            }
            
            var activeResidentView = contentRegion.ActiveViews.First();

            var currentView = (activeResidentView as FrameworkElement)
                ?.DataContext as IView;

            // Names are compared to the view type name, which is why each ViewName must match its
            // class name. A match reuses the live view through ReActivate; another view is removed
            // and the requested one registered in its place.
            if(currentView != null && viewToActivate.Name.Equals(currentView.Name, StringComparison.CurrentCultureIgnoreCase))
            {
                 // just call re-activate
                 currentView.ReActivate();
            }
            else
            {
                // Clearing the region first leaves it holding a single view once the requested
                // type is registered.
                contentRegion.RemoveAll();
                RegionManager.RegisterViewWithRegion(regionName, viewToActivate);
            }
        }

        protected static void DeActivateResidentView()
        {
        }

        protected int GetNewMessageCount()
        {
            // Counts messages with status New across all of the resident's messages.
            return DisplayState.Resident.Messages.Count(m => m.MessageStatus == ResidentMessageStatusType.New);
        }

        protected int CountNewMemoryAlbumItems()
        {
            // Sums new media items over all albums: albums with 2, 0 and 1 new items give 3.
            var memoryAlbumMediaItemLists = DisplayState.Resident.MemoryAlbumCollection.MemoryAlbums
                .Select(m => m.AlbumMediaItems);
            var numberNewItems = memoryAlbumMediaItemLists
                .Sum(itemList => itemList.Count(i => i.IsNew));
            return numberNewItems;
        }

        protected static string GetLanguageTextForKey(string key)
        {
            // Returns an empty string when no language definition has been loaded yet or the key
            // is null or empty; otherwise the lookup is left to the definition.
            var languageDefn = LanguageCommonViewModel.Current.LanguageDefn;
            if ( languageDefn == null || string.IsNullOrEmpty(key))
                return string.Empty;

            return languageDefn.GetTextValue(key);
        }

        protected void SetResidentViewLanguage()
        {
            try
            {
                // Skips the load when the resident's code matches the one already loaded, ignoring
                // case. When the resident's code is empty, "en" is loaded instead, but the stored
                // "en" never equals the empty code, so the fallback is loaded again on each call.
                if (!string.IsNullOrEmpty(_currentResidentLanguageCode) && _currentResidentLanguageCode.Equals(DisplayState.Resident.LanguageCode, StringComparison.OrdinalIgnoreCase))
                    return;

                var residentLanguageCode = DisplayState.Resident.LanguageCode;
                if (string.IsNullOrEmpty(residentLanguageCode))
                {
                    GetLogger().Warn("No language code defined for this resident. Falling back to the global default:en");
                    residentLanguageCode = "en";
                }
                GetLogger().Info("Changing resident views language code to:" + residentLanguageCode);
            
                // The resource name is built from the upper-cased code. For a resident code of
                // "fr", the stream looked up is ...Resources.Language.Resident.LangFR.xml, in the
                // assembly that holds LanguageCommonViewModel.
                var languageResourceNamespace = $"SELDELOR.Genie.Kiosk.Shared.Resources.Language.{"Resident"}.Lang{residentLanguageCode.ToUpper()}.xml";
                GetLogger().Debug("Language definition resource path:" + languageResourceNamespace);
                var assembly = Assembly.GetAssembly(typeof(LanguageCommonViewModel));
                using var stream = assembly.GetManifestResourceStream(languageResourceNamespace);
                // A missing resource is logged and thrown, but the catch below catches it too, so
                // the previous language stays in place and the call returns normally.
                if (stream == null)
                {
                    var errorMsg =
                        $"Language specific ManifestResourceStream was not found. It must be defined as an EMBEDDED resource.\nAssembly:{assembly}\nPath:{languageResourceNamespace}";
                    GetLogger().Error(errorMsg);
                    throw new ApplicationException(errorMsg);
                }

                var langDoc = new System.Xml.XmlDocument();
                langDoc.Load(stream);
                // Once parsed, the new definition replaces
                // LanguageCommonViewModel.Current.LanguageDefn, which changes the texts
                // GetLanguageTextForKey returns for every view.
                ResidentLanguage = new UILanguageDefn();
                ResidentLanguage.LoadLanguageData(langDoc.DocumentElement);
                // notify all of the language settings have changed 
                
                LanguageCommonViewModel.Current.LanguageDefn = ResidentLanguage;

                // The code is stored only after a successful load, so a failed load is tried again
                // on the next call.
                _currentResidentLanguageCode = residentLanguageCode;

                GetLogger().Info("Resident views language code has been successfully changed to:"+residentLanguageCode);
            }
            catch (Exception ex)
            {
                GetLogger().Error(ex);
            }
        }
    }
}
