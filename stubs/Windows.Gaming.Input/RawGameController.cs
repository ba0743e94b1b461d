// Stand-in for the kiosk panel, a HID game controller seen through WinRT's
// Windows.Gaming.Input.RawGameController, with only the members the controller service calls. It
// reports one controller named "HID-compliant game controller" with 32 buttons to each handler
// that subscribes, and reads the button states from the file named by GENIE_PANEL_FILE (32
// characters of 0/1, button 0 first; 1 is down) at each reading, so a run presses buttons by
// rewriting the file. A missing file reads as all buttons up.
using System;
using System.IO;
using System.Threading;

namespace Windows.Gaming.Input
{
    public enum GameControllerSwitchPosition
    {
        Center
    }

    public sealed class RawGameController
    {
        private static readonly RawGameController Panel = new RawGameController();

        public static event EventHandler<RawGameController> RawGameControllerAdded
        {
            add => value?.Invoke(null, Panel);
            remove { }
        }

        public static event EventHandler<RawGameController> RawGameControllerRemoved
        {
            add { }
            remove { }
        }

        public string DisplayName => "HID-compliant game controller";

        public int ButtonCount => 32;

        public ulong GetCurrentReading(bool[] buttonArray, GameControllerSwitchPosition[] switchArray, double[] axisArray)
        {
            var file = Environment.GetEnvironmentVariable("GENIE_PANEL_FILE");
            var states = string.Empty;
            // A file caught while it is being rewritten reads short; it is read again.
            for (var tries = 0; file != null && File.Exists(file) && states.Length < buttonArray.Length && tries < 20; tries++)
            {
                if (tries > 0) Thread.Sleep(5);
                states = File.ReadAllText(file).Trim();
            }

            for (var i = 0; i < buttonArray.Length; i++)
            {
                buttonArray[i] = i < states.Length && states[i] == '1';
            }

            return (ulong)DateTime.UtcNow.Ticks;
        }
    }
}
