/*
 * Registers the controller service to run as LocalSystem, start automatically, depend on MSMQ, and
 * start right after installation.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace SELDELOR.Genie.ControllerService
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
       
        private System.ComponentModel.IContainer components = null;

        //controller service installer
        private ServiceProcessInstaller controllerServiceProcessInstaller; 
        private ServiceInstaller controllerServiceInstaller;

        private void InitializeComponent()
        {
            controllerServiceProcessInstaller = new ServiceProcessInstaller();
            controllerServiceInstaller = new ServiceInstaller();

            controllerServiceProcessInstaller.Account = ServiceAccount.LocalSystem;//the service will be loged to this type of account
            //connect these 2 services so they know each other:
            controllerServiceProcessInstaller.Installers.AddRange(new Installer[]
            {
                controllerServiceInstaller
            });

            controllerServiceProcessInstaller.Password = null;
            controllerServiceProcessInstaller.Username = null;
            controllerServiceInstaller.Description = "Processes all controller button events and hands them to the State Machine Service";
            controllerServiceInstaller.DisplayName = "SELDELOR Genie Controller Service";
            controllerServiceInstaller.ServiceName = "ControllerService";

            //identifies other services this service needs.This service needs MMSMQ service.
            controllerServiceInstaller.ServicesDependedOn = new string[] { "MSMQ" };

            //the service starts automatically with the system
            controllerServiceInstaller.StartType = ServiceStartMode.Automatic;

            controllerServiceInstaller.AfterInstall += controllerServiceInstaller_AfterInstall;
            //combine everything together to self-install the service
            Installers.AddRange(new Installer[]
            {
                controllerServiceProcessInstaller, // process information
            });
        }

        /// <summary>
        /// Starts the newly installed service by name at once instead of waiting for the next boot.
        /// </summary>
        private void controllerServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            using (var sc = new ServiceController(controllerServiceInstaller.ServiceName))
            {
                sc.Start();
            }
        }
    }
}
