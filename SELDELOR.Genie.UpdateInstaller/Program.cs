/*
 * Opens MainForm on a single-threaded apartment thread; Application.Run returns once that form is
 * closed.
 */
using System;
using System.Windows.Forms;

namespace SELDELOR.Genie.UpdateInstaller
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
