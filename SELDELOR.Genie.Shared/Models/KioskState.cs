/*
 * Holds what the Hub's startup info returns for one kiosk, plus the flags the state machine sets
 * while running. When startup fails, Bootstrapper builds a bare instance that carries only the
 * machine name, the error message and possibly the offline flag, so every list below stays empty.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.Shared.Models
{
    /// <summary>
    /// The kiosk's configuration from the Hub (startup info) and its current mode and flags.
    /// </summary>
    public class KioskState
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string MachineName { get; set; }
        public KioskModeType Mode { get; set; }
        /// <summary>
        /// Non-empty means startup failed; Bootstrapper logs it and still hands this state to the
        /// client.
        /// </summary>
        public string StartupErrorMessage { get; set; }
        public bool RequestHandsetDown { get; set; }
        public bool PhoneBookRequestWithoutActivation { get; set; }
        public bool MemoryAlbumRequestWithoutActivation { get; set; }
        public bool UnrecognizedKeyCardId { get; set; }
        public bool IsDeActivating { get; set; }
        public bool ResidentSessionTimedOut { get; set; }
        public bool IsOffline { get; set; }
        public bool IsRebooting { get; set; }
        public bool IsActivating { get; set; }
        public bool IsImpersonating { get; set; }
        /// <summary>
        /// Collections start empty rather than null, so handlers can read a fallback instance from
        /// Bootstrapper without null checks.
        /// </summary>
        public KioskContactState Contact { get; set; } = new KioskContactState();
        public List<KioskButtonActionState> ButtonActions { get; set; } = new List<KioskButtonActionState>();
        public List<KioskResidentProfileState> ResidentProfiles { get; set; } = new List<KioskResidentProfileState>();
        public List<GenieInfoMediaBlobState> GenieManualMedia { get; set; } = new List<GenieInfoMediaBlobState>();
        public List<GenieInfoMediaBlobState> GeniePromotionalMedia { get; set; } = new List<GenieInfoMediaBlobState>();
        public List<AmbientPlaylistManifestItem> AmbientManifest { get; set; } = new List<AmbientPlaylistManifestItem>();
        public List<AmbientMediaBlob> AmbientMedia { get; set; } = new List<AmbientMediaBlob>();
        public List<AmbientMediaBlob> DefaultAmbientMedia { get; set; } = new List<AmbientMediaBlob>();
    }
}
