/*
 * Shared string constants naming a storage container, folders and a kiosk prefix for media
 * storage.
 */
namespace SELDELOR.Genie.MediaSync
{
    public static class StorageConstants
    {
        public const string AssetsContainer = "assets";
        public const string GenieAssets = "genie";
        public const string AmbientFolder = "ambient";
        public const string AnnouncementFolder = "announcement";
        public const string KioskPrefix = "k-";
    }
}
