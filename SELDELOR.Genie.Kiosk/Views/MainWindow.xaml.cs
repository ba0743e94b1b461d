/*
 * Sets up the kiosk's main window without a border, resizing or a taskbar entry, and registers
 * three views in its content region. Once the native handle exists, the window is maximized and
 * then moved and sized to the screen bounds read when it was built.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool MoveWindow(System.IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// The bounds of the first screen, which the window fills.
        /// </summary>
        readonly System.Drawing.Rectangle _screenRectangle = ScreenHandlerHelper.GetScreen(string.Empty).Bounds;

        public MainWindow(IRegionManager regionManager)
        {
            // The window style is set before InitializeComponent loads the markup.
            MainWindowProperties(this);
            InitializeComponent();

            regionManager.RegisterViewWithRegion("MainWindowContentRegion",
                typeof(StartupView));

            regionManager.RegisterViewWithRegion("MainWindowContentRegion",
                typeof(AmbientView));

            regionManager.RegisterViewWithRegion("MainWindowContentRegion",
                typeof(GenieInfoManualSelectionView));
        }

        void MainWindowProperties(Window window)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            // The maximize waits for SourceInitialized, which the base call in OnSourceInitialized
            // raises, so it runs before MoveWindow.
            window.SourceInitialized += (snd, arg) => { window.WindowState = WindowState.Maximized; };
        }
        
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);
            // The handle only exists after source initialization, so this is the earliest point at
            // which MoveWindow can place the window; bRepaint is false.
            MoveWindow(wndHelper.Handle, _screenRectangle.Left, _screenRectangle.Top, _screenRectangle.Width, _screenRectangle.Height, false);
        }
    }
}
