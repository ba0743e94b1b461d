namespace SELDELOR.Genie.Shared.Models
{
    public class KioskState
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string MachineName { get; set; }
        public string StartupErrorMessage { get; set; }
    }
}
