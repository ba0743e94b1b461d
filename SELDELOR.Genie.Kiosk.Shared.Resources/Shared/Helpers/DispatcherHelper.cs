using System;
using System.Windows;
using System.Windows.Threading;

namespace SELDELOR.Genie.Kiosk.Shared.Helpers
{
    /// <summary>
    /// Runs work on the UI thread from any thread, such as a queue's receiving thread.
    /// </summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Keeps the dispatcher of the calling thread, which must be the UI thread.
        /// </summary>
        public static void Initialize()
        {
            UIDispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs the action at once when called on the UI thread, otherwise queues it there.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (action == null) return;

            if (UIDispatcher == null || UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(action);
            }
        }
    }
}
