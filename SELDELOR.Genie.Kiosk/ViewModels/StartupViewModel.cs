/*
 * Shows startup information. The constructor derives the environment and a machine name from the
 * MediaRoot app setting, with the local host name as fallback. The version comes from the
 * executing assembly, and activation copies the kiosk's startup error message from the display
 * state.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Reflection;
using SELDELOR.Genie.Kiosk.Shared;
using SELDELOR.Genie.Kiosk.Shared.Helpers;
using SELDELOR.Genie.Kiosk.Views;
using SELDELOR.Genie.Shared;
using Prism;
using Prism.Commands;
using Prism.Regions;


namespace SELDELOR.Genie.Kiosk.ViewModels
{
    public class StartupViewModel : GenieViewModelBase, IView, IActiveAware, INavigationAware
    {
        public const string ViewName = "StartupView";
        private string _errorMessage;
        private bool _hasError;
        private string _machineName;
        private string _environment;

        public StartupViewModel(IRegionManager regionManager): base(regionManager)
        {
            // The MediaRoot setting must be present, because Contains and Substring are called on
            // it directly.
            var appsettingMediaRoot = System.Configuration.ConfigurationManager.AppSettings["MediaRoot"];
            // Case-sensitive match: "STAGE" anywhere in the setting means Staging.
            Environment = appsettingMediaRoot.Contains("STAGE") ? "Staging" : "Production";
            // Resolved once here and used only as the fallback name.
            var machineName = Dns.GetHostEntry("localhost").HostName;

            if (Environment == "Production")
            {
                // Uses the text after the last underscore, when one exists past the first
                // character. Example: "MEDIA_K1" gives "K1", and a setting with no underscore
                // gives the host name.
                MachineName = appsettingMediaRoot.LastIndexOf("_", StringComparison.Ordinal) > 0 ? appsettingMediaRoot.Substring(appsettingMediaRoot.LastIndexOf("_", StringComparison.Ordinal) + 1) : machineName;
            }
            else
            {
                // If the text after the last underscore is "STAGE", the host name is used.
                // Example: "MEDIA_STAGE" gives the host name and "MEDIA_STAGE_K2" gives "K2". With
                // no underscore, LastIndexOf returns -1, so "MEDIASTAGE" becomes the name itself.
                MachineName = appsettingMediaRoot.Substring(appsettingMediaRoot.LastIndexOf("_", StringComparison.Ordinal) + 1) == "STAGE" ? machineName : appsettingMediaRoot.Substring(appsettingMediaRoot.LastIndexOf("_", StringComparison.Ordinal) + 1);
            }
        }

        public string ApplicationVersion
        {
            get
            {
                // Read from the assembly on every get.
                Version exeVersion = Assembly.GetExecutingAssembly().GetName().Version;
                return $"{exeVersion}";
            }
        }

        public bool HasError
        {
            get => _hasError;
            set => SetProperty(ref _hasError, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public string MachineName
        {
            get => _machineName;
            set => SetProperty(ref _machineName, value);
        }

        public string Environment
        {
            get => _environment;
            set => SetProperty(ref _environment, value);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            DeActivated();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ReActivate();
        }

        public void Activated()
        {
            if (DisplayState == null)
            {
                return;
            }

            ErrorMessage = DisplayState.Kiosk.StartupErrorMessage;
            // A null or empty message means no error is shown.
            HasError = !string.IsNullOrEmpty(DisplayState.Kiosk.StartupErrorMessage);
        }

        /// <summary>
        /// A plain property here; setting it does not trigger activation.
        /// </summary>
        public bool IsActive { get; set; }
        public event EventHandler IsActiveChanged;

        public string Name => ViewName;

        public bool Active => IsActive;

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
