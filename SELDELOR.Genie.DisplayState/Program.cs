/*
 * Runs the ControlPanel form on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace SELDELOR.Genie.DisplayState;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.Run(new ControlPanel());
    }
}
