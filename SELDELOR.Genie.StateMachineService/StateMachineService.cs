using System.ServiceProcess;
using SELDELOR.Genie.StateMachineEngine;

namespace SELDELOR.Genie.StateMachineService
{
    /// <summary>
    /// Hosts the kiosk state machine. Everything after the start is driven by the queues: the
    /// display's ready message bootstraps the kiosk.
    /// </summary>
    public class StateMachineService : ServiceBase
    {
        private SMSShared _sms;

        public StateMachineService()
        {
            ServiceName = "StateMachineService";
        }

        protected override void OnStart(string[] args)
        {
            _sms = new SMSShared();
            _sms.OnStart();
        }

        protected override void OnStop()
        {
            SMSShared.OnStop();
        }
    }
}
