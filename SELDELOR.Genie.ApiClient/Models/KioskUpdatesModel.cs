/*
 * An id with an array of short update levels, plus error members.
 */
namespace SELDELOR.Genie.ApiClient.Models
{
    public class KioskUpdatesModel : ErrorBase
    {
        public int Id { get; set; }
        public short[] UpdateLevels { get; set; }
    }
}
