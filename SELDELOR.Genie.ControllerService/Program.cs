/*
 * Entry point for the executable. Given "/i" or "/u" as the first argument, it installs or
 * uninstalls this assembly as a Windows service. With no arguments, it hands a ControllerService
 * to the service control manager. Any other argument does nothing.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SELDELOR.Genie.ControllerService
{
    
    static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                //Custom process command. Install and uninstall
                if (args[0].Equals("/i", StringComparison.InvariantCultureIgnoreCase))
                {
                    // InstallHelper runs the RunInstaller-marked installers in this assembly. A
                    // leading "/u" switches it to uninstall.
                    ManagedInstallerClass.InstallHelper(new[] { System.Reflection.Assembly.GetExecutingAssembly().Location });
                }
                else if (args[0].Equals("/u", StringComparison.InvariantCultureIgnoreCase))
                {
                    ManagedInstallerClass.InstallHelper(new[] { "/u", System.Reflection.Assembly.GetExecutingAssembly().Location });
                }
            }
            else
            {

                var servicesToRun = new ServiceBase[]
                {
                    new ControllerService()
                };
                ServiceBase.Run(servicesToRun);
            }
        }
    }
}
