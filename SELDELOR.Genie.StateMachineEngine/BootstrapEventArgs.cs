using System;

namespace SELDELOR.Genie.StateMachineEngine
{
    /// <summary>
    /// Why the kiosk is bootstrapped again: the key card whose activation resumes afterwards.
    /// </summary>
    public class BootstrapEventArgs : EventArgs
    {
        public int ActivateKeyCardId { get; set; }
        public bool KioskManagerActivation { get; set; }
    }
}
