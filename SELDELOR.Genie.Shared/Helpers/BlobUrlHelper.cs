using System;
using System.Configuration;
using System.IO;

namespace SELDELOR.Genie.Shared.Helpers
{
    /// <summary>
    /// Local paths of synced media. The media root is the MediaRoot setting joined to the root of
    /// the program's drive, and each blob lies at &lt;root&gt;\&lt;container&gt;\&lt;blob name&gt;, as the media sync
    /// writes them.
    /// </summary>
    public static class BlobUrlHelper
    {
        private static string MediaRoot => Path.Combine(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory)!, ConfigurationManager.AppSettings["MediaRoot"] ?? string.Empty);

        public static string GetContainerName(int residentId) => $"resident-{residentId}";

        public static string GetLocalPath(string containerName, string blobName) =>
            Path.Combine(MediaRoot, containerName, blobName.Replace('/', Path.DirectorySeparatorChar));

        /// <summary>
        /// Maps a MIME type such as "image/jpeg" to the kind of content the kiosk shows.
        /// </summary>
        public static ResidentMediaContentType GetContentType(string contentType)
        {
            return GetMimeTypeName(contentType) switch
            {
                "image" => ResidentMediaContentType.Image,
                "video" => ResidentMediaContentType.Video,
                "audio" => ResidentMediaContentType.Audio,
                _ => ResidentMediaContentType.None
            };
        }

        /// <summary>
        /// The major part of a MIME type: "video/mp4" gives "video"; null gives null.
        /// </summary>
        public static string GetMimeTypeName(string contentType) => contentType?.Split('/')[0].ToLowerInvariant();

        /// <summary>
        /// The cover of a manual is its synced thumbnail: manuals\video\guide.mp4 has
        /// manuals\video\thumbnail\guide.jpg.
        /// </summary>
        public static string ManualCoverUrl(string blobName) =>
            GetLocalPath("manuals", Path.Combine(Path.GetDirectoryName(blobName) ?? string.Empty, "thumbnail", Path.GetFileNameWithoutExtension(blobName) + ".jpg"));

        /// <summary>
        /// The synced picture of a user: assets\user\&lt;id without "auth0|"&gt;\small or \large.
        /// </summary>
        public static string GetUserPicturePath(string picture, string userId, bool small)
        {
            if (string.IsNullOrEmpty(picture) || string.IsNullOrEmpty(userId)) return null;
            return Path.Combine(MediaRoot, "assets", "user", userId.Replace("auth0|", string.Empty), small ? "small" : "large", Path.GetFileName(picture));
        }
    }
}
