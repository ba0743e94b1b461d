/*
 * Backs the main window with a settable title and the running assembly's version, and stays alive
 * in its region.
 */
using System.Reflection;
using SELDELOR.Genie.Kiosk.Shared;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ViewModels
{
    public class MainWindowViewModel : GenieViewModelBase, IRegionMemberLifetime
    {
        private string _mainWindowMainWindowTitle = "SELDELOR Genie Kiosk";

        public MainWindowViewModel(IRegionManager regionManager) : base(regionManager)
        {
        }

        public string MainWindowTitle
        {
            get => _mainWindowMainWindowTitle;
            set => SetProperty(ref _mainWindowMainWindowTitle, value);
        }

        public string ApplicationVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Returning true tells Prism not to remove this member from its region when it is
        /// deactivated.
        /// </summary>
        public bool KeepAlive => true;
    }
}
