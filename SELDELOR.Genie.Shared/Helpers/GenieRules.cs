using System.IO;
using SELDELOR.Genie.Shared.Models;

namespace SELDELOR.Genie.Shared.Helpers
{
    /// <summary>
    /// Rules the kiosk display applies to the media it is given.
    /// </summary>
    public static class GenieRules
    {
        /// <summary>
        /// An ambient blob can be played when it names a file that the media sync has put on this
        /// kiosk. A null blob is not valid.
        /// </summary>
        public static bool IsValidAmbientMediaBlob(AmbientMediaBlob blob) =>
            blob != null && !string.IsNullOrEmpty(blob.BlobName) && File.Exists(BlobUrlHelper.GetLocalPath(blob.ContainerName, blob.BlobName));
    }
}
