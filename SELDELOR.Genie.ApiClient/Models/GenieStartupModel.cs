/*
 * Startup details of a machine: software version, machine name, IP and MAC addresses, system date
 * and time, and several Windows version fields. All members are plain settable properties with no
 * checks.
 */
using System;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class GenieStartupModel
    {
        public string Version { get; set; }
        public string MachineName { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public DateTime SystemDateTime { get; set; }
        public string WindowsVersion { get; set; }
        public string WindowsEnvironmentOsVersion { get; set; }
        public string WindowsDisplayVersion { get; set; }
        public string WindowsEditionId { get; set; }
        public string WindowsReleaseId { get; set; }
    }
}
