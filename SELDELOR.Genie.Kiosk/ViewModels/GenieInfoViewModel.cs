/*
 * Fills the information screen with fixed texts, looked up by key once, and with contact details
 * from DisplayState.Kiosk.Contact when a contact name is set. A pending resident activation or
 * unrecognized-key message starts the informational message timer instead, and nothing else is
 * updated. Activation runs on navigation and when IsActive is set to true.
 */
using System;
using SELDELOR.Genie.Kiosk.Shared;
using Prism.Commands;
using Prism.Regions;


namespace SELDELOR.Genie.Kiosk.ViewModels
{
    public class GenieInfoViewModel: GenieViewModelBase, IView, INavigationAware
    {
        public const string ViewName = "GenieInfoView";
        private string _contactName;
        private string _contactEmail;
        private string _contactPosition;
        private string _contactAvailability;
        private string _contactPhoto;
        /// <summary>
        /// True only when the kiosk contact has a non-empty name.
        /// </summary>
        private bool _hasCustomContactInfo;
        private string _xGenieInfoTitle;
        private string _xItsAn;
        private string _xEasyToUse;
        private string _xCommunicationsPlatform;
        private string _xAllowingResidents;
        private string _xToWatchManuals;
        private string _xEscape;
        private string _xGetYouStarted;
        private string _xReplaceHandset;
        private string _xWebsiteURL;
        private bool _isActive;


        public GenieInfoViewModel(IRegionManager regionManager): base(regionManager)
        {
        }

        public string ContactName
        {
            get => _contactName;
            set => SetProperty(ref  _contactName, value);
        }

        public string ContactEmail
        {
            get => _contactEmail;
            set => SetProperty(ref _contactEmail, value);
        }

        public string ContactPosition
        {
            get => _contactPosition;
            set => SetProperty(ref _contactPosition, value);
        }
        public string ContactAvailability
        {
            get => _contactAvailability;
            set => SetProperty(ref _contactAvailability, value);
        }

        public string ContactPhoto
        {
            get => _contactPhoto;
            set => SetProperty(ref _contactPhoto, value);
        }

        public bool HasCustomContactInfo
        {
            get => _hasCustomContactInfo;
            set => SetProperty(ref _hasCustomContactInfo, value);
        }

        public string XGenieInfoTitle
        {
            get => _xGenieInfoTitle;
            set => SetProperty(ref _xGenieInfoTitle, value);
        }

        public string XItsAn
        {
            get => _xItsAn;
            set => SetProperty(ref _xItsAn, value);
        }

        public string XEasyToUse
        {
            get => _xEasyToUse;
            set => SetProperty(ref _xEasyToUse, value);
        }

        public string XCommunicationsPlatform
        {
            get => _xCommunicationsPlatform;
            set => SetProperty(ref _xCommunicationsPlatform, value);
        }

        public string XAllowingResidents
        {
            get => _xAllowingResidents;
            set => SetProperty(ref _xAllowingResidents, value);
        }

        public string XToWatchManuals
        {
            get => _xToWatchManuals;
            set => SetProperty(ref _xToWatchManuals, value);
        }

        public string XEscape
        {
            get => _xEscape;
            set => SetProperty(ref _xEscape, value);
        }

        public string XGetYouStarted
        {
            get => _xGetYouStarted;
            set => SetProperty(ref _xGetYouStarted, value);
        }

        public string XReplaceHandset
        {
            get => _xReplaceHandset;
            set => SetProperty(ref _xReplaceHandset, value);
        }

        public string XWebsiteURL
        {
            get => _xWebsiteURL;
            set => SetProperty(ref _xWebsiteURL, value);
        }

        public string Name => ViewName;

        public bool Active => IsActive;

        public void Activated()
        {
            // On an early return like this on the first activation, the texts stay null until a
            // later activation.
            if (ResidentActivationInProgress || ShowUnRecognizedKeyMessage)
            {
                StartInformationalMessageTimer();
                return;
            }

            // XGenieInfoTitle is assigned last and serves as the loaded-once flag. If that lookup
            // returns null, all ten lookups repeat on each activation.
            if (XGenieInfoTitle == null)
            {
                XItsAn = GetTextForExpressionKey("ItsAn");
                XEasyToUse = GetTextForExpressionKey("EasyToUse");
                XCommunicationsPlatform = GetTextForExpressionKey("CommunicationsPlatform");
                XAllowingResidents = GetTextForExpressionKey("AllowingResidents");
                XToWatchManuals = GetTextForExpressionKey("ToWatchManuals");
                XEscape = GetTextForExpressionKey("Escape");
                XGetYouStarted = GetTextForExpressionKey("GetYouStarted");
                XReplaceHandset = GetTextForExpressionKey("ReplaceHandset");
                XWebsiteURL = GetTextForExpressionKey("WebsiteURL");
                XGenieInfoTitle = GetTextForExpressionKey("GenieInfoTitle");
            }

            // The ! operator only silences the compiler's nullable warning; it performs no runtime
            // check.
            RequestHandsetDown = DisplayState!.Kiosk.RequestHandsetDown;

            HasCustomContactInfo = !string.IsNullOrEmpty(DisplayState.Kiosk.Contact.Name);

            // Without a contact name, the Contact properties keep whatever values they held
            // before.
            if (!HasCustomContactInfo)
            {
                return;
            }

            ContactName = DisplayState.Kiosk.Contact.Name;
            ContactPosition = DisplayState.Kiosk.Contact.Position;
            ContactEmail = DisplayState.Kiosk.Contact.Email;
            ContactAvailability = DisplayState.Kiosk.Contact.Availability;
            ContactPhoto = DisplayState.Kiosk.Contact.ContactPictureFileName;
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
