/*
 * Contact details held in KioskState.Contact: name, position, email, availability text and picture
 * file name.
 */
namespace SELDELOR.Genie.Shared.Models
{
    public class KioskContactState
    {
        public string Name { get; set; }
        public string Position { get; set; }
        public string Email { get; set; }
        public string Availability { get; set; }
        public string ContactPictureFileName { get; set; }
    }
}
