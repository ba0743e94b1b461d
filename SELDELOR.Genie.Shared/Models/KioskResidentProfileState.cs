/*
 * A resident profile in KioskState.ResidentProfiles, tying a resident id to a key card id, with
 * name, language, picture and selection flag.
 */
namespace SELDELOR.Genie.Shared.Models
{
    public class KioskResidentProfileState
    {
        public int ResidentId { get; set; }
        public int KeyCardId { get; set; }
        public string Name { get; set; }
        public string LanguageCode { get; set; }
        public string ResidentPictureFileName { get; set; }
        public bool IsSelected { get; set; }
    }
}
