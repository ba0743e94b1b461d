/*
 * Runs StateMachineService as a Windows service; ServiceBase.Run blocks until the service stops.
 */
using System.ServiceProcess;

namespace SELDELOR.Genie.StateMachineService
{
    static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new StateMachineService());
        }
    }
}
