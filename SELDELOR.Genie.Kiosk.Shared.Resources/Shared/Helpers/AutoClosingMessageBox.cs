using System;
using System.Windows;
using System.Windows.Threading;

namespace SELDELOR.Genie.Kiosk.Shared.Helpers
{
    /// <summary>
    /// A message box that closes itself after a timeout, so the kiosk never waits for a click
    /// that nobody can give.
    /// </summary>
    public static class AutoClosingMessageBox
    {
        public static MessageBoxResult Show(string text, string caption, int timeoutMs, MessageBoxButton buttons, MessageBoxImage icon)
        {
            // The box is owned by a hidden window that the timer closes, which closes the box too.
            var owner = new Window
            {
                Width = 0, Height = 0, WindowStyle = WindowStyle.None, ShowInTaskbar = false, ShowActivated = false,
                Left = -10000, Top = -10000
            };
            owner.Show();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeoutMs) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                owner.Close();
            };
            timer.Start();
            try
            {
                return MessageBox.Show(owner, text, caption, buttons, icon);
            }
            finally
            {
                timer.Stop();
                if (owner.IsLoaded) owner.Close();
            }
        }
    }
}
