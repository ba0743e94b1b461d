/*
 * Picks a monitor whose device name contains a given substring, falling back to the first screen,
 * and finds the monitor a WPF window occupies.
 */
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace SELDELOR.Genie.Kiosk
{
    public class ScreenHandlerHelper
    {
        public static Screen GetScreen(string withName)
        {
            var screens = Screen.AllScreens;
            try
            {
                if (screens.Length > 0)
                {
                    // Contains is case-sensitive, and a null withName throws, which the catch
                    // turns into the first screen.
                    var screen = screens.FirstOrDefault(s => s.DeviceName.Contains(withName));
                    if (screen != null)
                        return screen;
                }
            }
            catch
            {
                return screens[0];
            }
            return screens[0];
        }

        public static Screen GetCurrentScreen(Window window)
        {
            // Window bounds are truncated to integers. FromRectangle returns the screen holding
            // the largest part of that rectangle.
            return Screen.FromRectangle(new System.Drawing.Rectangle((int)window.Left,
                (int)window.Top, (int)window.Width, (int)window.Height));
        }
    }
}
