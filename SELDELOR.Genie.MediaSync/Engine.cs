/*
 * Keeps a local media folder on a kiosk in step with blob storage and a web API. The constructor
 * reads app settings and builds the storage and token helpers. Initialize gets a token and, once,
 * looks up the kiosk id and last sync date by machine name. SyncMedia then fetches the kiosk
 * status and media list, downloads missing user pictures, resident pictures, media files and
 * thumbnails, and deletes local files and folders the list no longer names; SyncAssets does the
 * same for the "assets" tree. Failures are logged and recorded in the shared _isError flag rather
 * than thrown, and the server-side kiosk status is reset only when that flag stays clear. Call the
 * constructor, then Initialize, before either sync, because both use the token and kiosk id that
 * Initialize stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using SELDELOR.Genie.ApiClient.Clients;
using SELDELOR.Genie.ApiClient.Models;
using SELDELOR.Genie.TokenService;
using Azure.Storage.Blobs.Models;

namespace SELDELOR.Genie.MediaSync
{
    /// <summary>
    /// One instance holds the kiosk identity, token, last sync date and error flag between calls,
    /// so every public method works from whatever the most recent Initialize left in those fields.
    /// </summary>
    public class Engine
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read once for the class and used by ConvertM4AToMp3 to build the ffmpeg path relative to
        /// the application base directory; the constructor reads the same setting again to check
        /// that the executable exists.
        /// </summary>
        private static readonly string FFMPEGFolder = ConfigurationManager.AppSettings["ffmpegFolder"];

        /// <summary>
        /// Local subfolder under each media path that receives thumbnails, with large ones one
        /// level deeper in ThumbnailsLargeFolder.
        /// </summary>
        private const string ThumbnailFolder = "thumbnail";
        /// <summary>
        /// Blobs from this container are checked against _maxManualSize instead of _maxFileSize,
        /// and their limit is shown in GB rather than MB.
        /// </summary>
        private const string ManualsContainer = "manuals";
        /// <summary>
        /// Storage container that thumbnails are downloaded from, addressed as
        /// "{container}/{mediaPath}/{name}.jpg".
        /// </summary>
        private const string ThumbnailsContainer = "thumbnails";
        /// <summary>
        /// Used both for large thumbnails and for the large resident picture folder.
        /// </summary>
        private const string ThumbnailsLargeFolder = "large";

        private readonly string _apiBaseUrl;
        /// <summary>
        /// Replaced on every Initialize call; API clients are created per call with whatever value
        /// is current.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Holds 0 until a kiosk lookup succeeds. It is sent with every kiosk-specific API call and
        /// also forms the "k-{id}" storage container used for kiosk-made folders.
        /// </summary>
        private int _kioskId;
        private string _machineName;
        /// <summary>
        /// Null when the ResidentId setting is empty; a non-numeric value makes int.Parse throw.
        /// </summary>
        private int? _residentId;

        private readonly IMediaStorageManager _mediaStorageManager;
        private readonly TokenService.Engine _tokenService;

        /// <summary>
        /// Built from the drive root of the base directory, not from the base directory itself; see
        /// the constructor for a worked path.
        /// </summary>
        private readonly string _mediaRoot;
        /// <summary>
        /// Byte limits; a blob larger than its limit is skipped with a warning and is not counted
        /// as an error.
        /// </summary>
        private readonly long _maxFileSize;
        private readonly long _maxManualSize;
        /// <summary>
        /// Compared with each asset blob's last-modified time in SyncMiscAssets; null makes every
        /// existing asset count as recently changed.
        /// </summary>
        private DateTime? _dateLastSync;

        private const string JsonFilename = "SyncData.json";
        /// <summary>
        /// Cache of the media list beside the executable, read or written only when UseJsonData is
        /// on.
        /// </summary>
        private readonly string _pathJsonFile;

        /// <summary>
        /// Set by any failed step and cleared only at the start of Initialize, so one failure keeps
        /// SyncMedia from resetting the kiosk status until Initialize runs again.
        /// </summary>
        private bool _isError;

        /// <summary>
        /// Once true, later Initialize calls only refresh the token.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Checked only by SyncMedia to refuse a second concurrent run; cleared in the finally
        /// blocks of both SyncMedia and Initialize.
        /// </summary>
        public bool IsSyncing { get; private set; }

        /// <summary>
        /// Window in seconds used by SyncMiscAssets: an existing asset is downloaded again when its
        /// blob changed less than this many seconds before the last sync, or at any time after it.
        /// </summary>
        public int IntervalAssets { get; set; }


        /// <summary>
        /// When true, GetMediaBlobsModel writes the fetched media list to SyncData.json and may
        /// read it back on an unmodified status.
        /// </summary>
        public bool UseJsonData { get; set; }

        /// <summary>
        /// Reads every setting the sync needs. If ffmpeg.exe or the MediaRoot setting is missing,
        /// it logs and returns early, leaving the size limits, storage manager, media root and
        /// token service unset; Initialize then fails inside its own try block and only logs.
        /// Missing or malformed numeric settings make long.Parse or int.Parse throw out of the
        /// constructor.
        /// </summary>
        public Engine()
        {
            Logger.Trace("SELDELOR.Genie.MediaSync.Engine ctor. Start.");

            _apiBaseUrl = ConfigurationManager.AppSettings["ApiBaseUrl"];

            // Deleting the cache here means the cached branch in GetMediaBlobsModel can only ever
            // read a file written earlier in the same process run.
            _pathJsonFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, JsonFilename);

            //Remove the file since it's not used anymore
            if (File.Exists(_pathJsonFile))
            {
                File.Delete(_pathJsonFile);
            }

            var machineName = ConfigurationManager.AppSettings["MachineName"];
            // The API identifies this kiosk by this name, so an empty MachineName setting falls
            // back to the host name that DNS resolves for "localhost".
            _machineName = !string.IsNullOrEmpty(machineName) ? machineName : Dns.GetHostEntry("localhost").HostName;

            var residentId = ConfigurationManager.AppSettings["ResidentId"];
            _residentId = string.IsNullOrEmpty(residentId) ? (int?)null : int.Parse(residentId!);

            var ffmpegFolder = ConfigurationManager.AppSettings["ffmpegFolder"];
            // Path.Combine returns ffmpegFolder unchanged when the setting is already an absolute
            // path.
            var ffmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ffmpegFolder);
            var ffmpegExe = Path.Combine(ffmpegPath, "ffmpeg.exe");
            if (!File.Exists(ffmpegExe))
            {
                Logger.Error($"The required FFMpeg executable was not found in the configured folder: {ffmpegPath}");
                return;
            }

            var mediaRoot = ConfigurationManager.AppSettings["MediaRoot"];
            if (string.IsNullOrEmpty(mediaRoot))
            {
                Logger.Error("Media root path is empty.");
                return;
            }

            // Both limits are in bytes and are compared with blob sizes reported by storage.
            _maxFileSize = long.Parse(ConfigurationManager.AppSettings["MaxFileSize"]!);
            _maxManualSize = long.Parse(ConfigurationManager.AppSettings["MaxManualSize"]!);

            var connectionString = ConfigurationManager.AppSettings["StorageConnectionString"];
            // The storage manager is created once and shared by every download and property lookup
            // below.
            _mediaStorageManager = new MediaStorageManager(connectionString!);

            var rootFolder = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
            // For example, a base directory of "C:\app\bin\" and MediaRoot "media" give
            // "C:\media"; a rooted MediaRoot replaces the drive root entirely.
            _mediaRoot = Path.Combine(rootFolder!, mediaRoot);

            // These client credentials are handed to the token engine, which Initialize asks for a
            // fresh access token on every call.
            var oauthConfig = new ApiTokenConfig()
            {
                ApiBaseUrl = _apiBaseUrl,
                ClientId = ConfigurationManager.AppSettings["ClientId"],
                ClientSecret = ConfigurationManager.AppSettings["ClientSecret"],
                Audience = ConfigurationManager.AppSettings["Audience"]
            };

            _tokenService = new TokenService.Engine(oauthConfig);

            Logger.Trace("SELDELOR.Genie.MediaSync.Engine ctor. End.");
        }

        /// <summary>
        /// Refreshes the token on every call and, until one lookup has succeeded, resolves the
        /// kiosk id and last sync date from the machine name. Any exception is logged and sets
        /// _isError, and IsInitialized stays false so the next call retries the lookup. The finally
        /// block also clears IsSyncing.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // The only place the error flag is cleared, so the outcome of a sync reflects
                // everything since the last Initialize.
                _isError = false;

                // The token is fetched on every call, even after initialization. Kiosk lookup and
                // configuration happen until a lookup has succeeded.
                _accessToken = _tokenService.GetAccessToken();
                if (string.IsNullOrEmpty(_accessToken))
                {
                    // Thrown inside the try, so an empty token is logged and flagged rather than
                    // propagated to the caller.
                    throw new ApplicationException("Failed to obtain an API access token.");
                }

                if (IsInitialized)
                {
                    return;
                }

                // Re-reads the same settings the constructor read, so the values logged and used
                // below come from this call.
                var machineName = ConfigurationManager.AppSettings["MachineName"];
                _machineName = !string.IsNullOrEmpty(machineName) ? machineName : Dns.GetHostEntry("localhost").HostName;

                var residentId = ConfigurationManager.AppSettings["ResidentId"];
                _residentId = string.IsNullOrEmpty(residentId) ? (int?)null : int.Parse(residentId!);

                Logger.Info($"Configuring for kiosk with machine name {_machineName}");
                if (_residentId.HasValue)
                {
                    Logger.Info($"Configuring to sync only the resident with Id {_residentId}");
                }

                //Get last updated date from api
                var client = new GenieKioskClient(_apiBaseUrl, _accessToken);
                // The returned KioskId drives every later kiosk-specific API call and the "k-{id}"
                // storage container.
                var sync = client.GetLastMediaSyncDateByMachineName(_machineName);
                _kioskId = sync.KioskId;
                // Only the clock time is kept; SyncMiscAssets compares it with blob LastModified
                // converted to local time.
                _dateLastSync = sync.SyncDate.DateTime;

                Logger.Info($"Last media sync date for kiosk id {_kioskId} : {_dateLastSync}");
                IsInitialized = true;
            }
            catch (System.Security.SecurityException ex)
            {
                _isError = true;
                Logger.Error(ex, "Security Exception in Initialize()");
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, "Exception in Initialize()");
            }
            finally
            {
                IsSyncing = false;
            }
        }

        /// <summary>
        /// Runs one full media pass in a fixed order: user pictures and resident pictures, which
        /// both live under assets, then container media, then thumbnails, then removal of stray
        /// files and folders. The folder removal at the end needs fullFullNames to contain every
        /// folder the earlier steps rely on, or DeleteFolders deletes it. The kiosk status is reset
        /// only if nothing set _isError since the last Initialize.
        /// </summary>
        public void SyncMedia()
        {
            // Only this entry point checks the flag; SyncAssets and Initialize ignore it.
            if (IsSyncing)
            {
                Logger.Warn("The sync was triggered externally while a previous sync is still in progress.  Aborting.");
                return;
            }

            try
            {
                IsSyncing = true;

                var kioskStatus = GetKioskStatus();

                // GetKioskStatus already throws for severities above 0, so this catches the
                // remaining cases where a severity is present, such as 0 or a negative value.
                if (kioskStatus.ErrorSeverity.HasValue)
                {
                    throw new ApplicationException($"Error getting kiosk status: {kioskStatus.ErrorMessage}");
                }

                var isModified = kioskStatus.IsModified;
                // A modified status forces a fresh fetch from the API even when a cached
                // SyncData.json exists.
                var mediaBlobsModel = GetMediaBlobsModel(isModified);
                // A null model means the fetch failed and was logged inside GetMediaBlobsModel;
                // the pass ends without cleanup or status reset.
                if (mediaBlobsModel?.Media == null)
                {
                    return;
                }

                var mediaBlobs = mediaBlobsModel.Media.ToArray();
                // Distinct container names decide which local top-level folders are synced and
                // kept.
                var containers = mediaBlobsModel.Media.Select(b => b.ContainerName).Distinct().ToArray();

                // A null UserPictures or ResidentPictureIds collection makes ToArray throw, which
                // the outer catch logs and flags.
                var userPictures = mediaBlobsModel.UserPictures.ToArray();
                var residentPictureIds = mediaBlobsModel.ResidentPictureIds.ToArray();
                // A null list of modified residents becomes empty, so no resident picture is
                // forced to refresh.
                var residentIds = kioskStatus.ModifiedResidentIds?.ToArray() ?? Array.Empty<int>();

                SyncUserPictures(userPictures);

                SyncResidentPictures(residentPictureIds, residentIds, _mediaRoot);

                // Blobs whose MediaPath is exactly one of these strings get no thumbnail folder
                // and no thumbnail download.
                var excludeThumbnailPaths = new[] { "audio", "voice-message" };

                // The returned folders are both kept by DeleteFolders and skipped by the
                // per-container DeleteFiles, so thumbnails are not deleted as stray media files.
                var fullThumbnailPaths = GetAllThumbnailPaths(mediaBlobs, _mediaRoot, excludeThumbnailPaths);

                // Union removes duplicates. For example, root "C:\media" and a blob in container
                // "c1" under MediaPath "video" add "C:\media", "C:\media\c1" and
                // "C:\media\c1\video", plus that blob's thumbnail folders when it uses thumbnails.
                var fullFullNames = new List<string>
                {
                    _mediaRoot
                }
                .Union(containers.Select(container => Path.Combine(_mediaRoot, container)))
                .Union(mediaBlobsModel.Media.Select(b => Path.Combine(_mediaRoot, b.ContainerName, b.MediaPath)))
                .Union(fullThumbnailPaths)
                .ToArray();

                // Downloads missing media per container and, inside each container, deletes files
                // not in the list.
                SyncMedia(containers, mediaBlobs, fullThumbnailPaths);
                // Thumbnails for each container are fetched only after the media pass, so
                // media-file cleanup has already run.
                SyncThumbnails(containers, mediaBlobs, excludeThumbnailPaths);

                //Delete any media files NOT IN the blob collection
                DeleteFiles(_mediaRoot, Array.Empty<MediaBlobModel>(), false, null, null);

                //Delete any folders NOT IN the blob collection
                var excludeRootFolders = new[] { Path.Combine(_mediaRoot, "assets") };
                DeleteFolders(_mediaRoot, fullFullNames, excludeRootFolders);

                // Errors leave the status untouched so the server keeps reporting this kiosk as
                // modified and the next pass retries.
                if (_isError)
                {
                    Logger.Info("Error(s) occurred.  Kiosk status has NOT been reset.  Will retry...");
                }
                else
                {
                    Logger.Info("Error free!  Resetting kiosk status...");
                    ResetKioskStatus();
                }
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, "SyncMedia()");
            }
            finally
            {
                IsSyncing = false;
            }
        }

        /// <summary>
        /// Syncs the shared assets container. It neither checks nor sets IsSyncing, and its
        /// failures set _isError, which a later SyncMedia reads when deciding whether to reset the
        /// kiosk status.
        /// </summary>
        public void SyncAssets()
        {
            try
            {
                var assetBlobsModel = GetAssetBlobsModel();
                if (assetBlobsModel?.Assets == null)
                {
                    // A null model or asset list means the fetch failed and was logged; nothing
                    // local is changed.
                    return;
                }

                var assetBlobs = assetBlobsModel.Assets.ToArray();

                SyncMiscAssets(assetBlobs);
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, "SyncAssets()");
            }
        }

        /// <summary>
        /// The parameter only updates the local _dateLastSync that SyncMiscAssets compares against;
        /// the API call is sent the kiosk id alone. A non-empty returned string is treated as an
        /// error message and flagged.
        /// </summary>
        public void UpdateSyncDate(DateTime dateLastSync)
        {
            try
            {
                _dateLastSync = dateLastSync;

                var client = new KiosksClient(_apiBaseUrl, _accessToken);
                var error = client.UpdateMediaSyncDate(_kioskId);
                if (!string.IsNullOrEmpty(error))
                {
                    throw new ApplicationException(error);
                }
            }
            catch (System.Security.SecurityException ex)
            {
                _isError = true;
                Logger.Error(ex, "Security Exception in UpdateSyncDate()");
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, "Exception in UpdateSyncDate()");
            }
        }

        /// <summary>
        /// For each container, this maps blobs to local targets, downloads those missing within the
        /// size limit, converts .m4a to .mp3, and then removes files in the container folder that
        /// are not targets. Per-blob download failures are flagged and skipped. An exception
        /// outside those inner catches ends the loop, so remaining containers are not processed in
        /// that pass.
        /// </summary>
        private void SyncMedia(IEnumerable<string> containers, MediaBlob[] mediaBlobs, string[] thumbnailPaths)
        {
            // Both values are assigned while ToArray runs the mapping, so from then on they hold
            // the last mapped blob of the container.
            string? currentContainer = null;
            string? currentBlobName = null;

            try
            {
                foreach (var container in containers)
                {
                    var rootFolder = Path.Combine(_mediaRoot, container);
                    var mediaBlobsInContainer = mediaBlobs.Where(b => b.ContainerName == container);
                    // Media in these two containers is fetched from the per-kiosk container
                    // "k-{id}", with the container name as a blob-name prefix.
                    var isKioskMakesDir = new[] { "ambient", "announcement" }.Contains(container);

                    var syncBlobs = mediaBlobsInContainer.Select(b =>
                    {
                        currentContainer = b.ContainerName;

                        var blobFilename = b.Filename;
                        var blobFileExtension = Path.GetExtension(blobFilename!);
                        // The local target takes the converted name, so the existence check below
                        // looks for the .mp3. For example, "song.m4a" becomes "song.mp3".
                        var blobFilenameAlt = blobFileExtension == ".m4a" ? Path.ChangeExtension(blobFilename, ".mp3") : blobFilename;

                        var blobPath = Path.Combine(rootFolder, b.MediaPath!);
                        var blobFullName = Path.Combine(blobPath, blobFilenameAlt ?? string.Empty);

                        // Blob names always use forward slashes, independent of the local
                        // separator.
                        var blobName = $"{b.MediaPath}/{b.Filename}";
                        currentBlobName = blobName;
                        return new MediaBlobModel
                        {
                            BlobName = blobName,
                            Path = blobPath,
                            Filename = blobFilenameAlt,
                            FullName = blobFullName,
                            FilenameOrigin = blobFilename,
                            Size = b.Size,
                            IsConvertToMp3 = blobFileExtension == ".m4a"
                        };
                    }).ToArray();

                    foreach (var syncBlob in syncBlobs)
                    {
                        // Only missing files are fetched; an existing local file is never compared
                        // with the blob's size or date.
                        if (!File.Exists(syncBlob.FullName))
                        {
                            // A blob without a reported size counts as 0 bytes and always passes
                            // the limit.
                            var size = syncBlob.Size ?? 0;
                            // For example, container "ambient", kiosk 7 and blob "x/a.mp4"
                            // download from container "k-7" as "ambient/x/a.mp4".
                            var containerName = !isKioskMakesDir ? container : $"k-{_kioskId}";
                            var blobName = isKioskMakesDir
                                ? $"{container}/{syncBlob.BlobName}"
                                : syncBlob.BlobName;
                            var maxSize = container == ManualsContainer ? _maxManualSize : _maxFileSize;
                            var maxType = container == ManualsContainer ? "manual" : "media file";
                            var formattedSize = GetFormattedSize(size);
                            // For example, a manual limit of 2,500,000,000 shows as "2.5GB" and a
                            // media limit of 150,000,000 shows as "150MB".
                            var formattedMaxSize = container == ManualsContainer
                                ? $"{Math.Round(maxSize / 1000000000.0, 2)}GB"
                                : $"{Math.Round(maxSize / 1000000.0, 1)}MB";

                            // An oversized blob is only warned about, so it does not stop the
                            // kiosk status reset.
                            if (size > maxSize)
                            {
                                Logger.Warn($"The blob '{container}/{syncBlob.BlobName}' with size {formattedSize} was not synced because it exceeds the max {maxType} size of {formattedMaxSize}");
                                continue;
                            }

                            Logger.Info($"Downloading blob '{container}/{blobName}' with size {formattedSize}...");
                            byte[] blobBytes;

                            try
                            {
                                blobBytes = _mediaStorageManager.GetBlobBytes(containerName!, blobName);
                            }
                            catch (Exception ex)
                            {
                                _isError = true;
                                Logger.Error(ex, "GetBlobBytes()");
                                // The next blob is still processed; the error flag keeps this pass
                                // from resetting the kiosk status.
                                continue;
                            }

                            Logger.Info("Download complete.");

                            if (!Directory.Exists(syncBlob.Path!))
                            {
                                Directory.CreateDirectory(syncBlob.Path!);
                                Logger.Info($"Path '{syncBlob.Path!}' was created.");
                            }

                            // Converted blobs are first written under their original .m4a name
                            // next to the target. ConvertM4AToMp3 reads that file, writes
                            // FullName, and then deletes the .m4a.
                            File.WriteAllBytes(syncBlob.IsConvertToMp3 ? Path.Combine(syncBlob.Path!, syncBlob.FilenameOrigin!) : syncBlob.FullName!, blobBytes);

                            // The string returned by the converter is the ffmpeg standard output,
                            // logged only when it is not empty.
                            if (syncBlob.IsConvertToMp3)
                            {
                                Logger.Error($"Converting file '{syncBlob.FilenameOrigin}' to wav...");
                                var result = ConvertToMp3(syncBlob);
                                if (!string.IsNullOrEmpty(result))
                                {
                                    Logger.Error(result);
                                }
                            }
                            
                            Logger.Info($"File '{syncBlob.FullName}' was added.");
                        }
                    }

                    // Files whose FullName matches a target are kept, including the .mp3 of a
                    // converted blob. Subfolders listed in thumbnailPaths are not entered at all,
                    // so thumbnails inside them are left for SyncThumbnails to manage.
                    DeleteFiles(rootFolder, syncBlobs, true, thumbnailPaths, null);
                }
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"SyncMedia() blob: {currentContainer}/{currentBlobName}");
            }
        }

        /// <summary>
        /// Downloads assets that are missing, or that changed within IntervalAssets of the last
        /// sync, into "assets" under the media root, then removes stray files and folders there.
        /// The user and resident picture trees are left to their own sync methods.
        /// </summary>
        private void SyncMiscAssets(AssetBlob[] assetBlobs)
        {
            string? currentBlobName = null;

            try
            {
                var rootFolder = Path.Combine(_mediaRoot, "assets");

                // Gives one entry per distinct asset path; the group is never empty, so each entry
                // is that group's AssetPath.
                var assetPaths = assetBlobs
                    .GroupBy(b => b.AssetPath!)
                    .Select(g => g.FirstOrDefault()?.AssetPath ?? string.Empty)
                    .ToArray();

                // BlobName is the storage name inside the "assets" container; an asset with no
                // path is stored under its bare file name.
                var syncBlobs = assetBlobs.Select(b =>
                {
                    var blobPath = Path.Combine(rootFolder, b.AssetPath!);
                    var blobFullName = Path.Combine(blobPath, b.Filename!);
                    var syncBlob = new MediaBlobModel()
                    {
                        BlobName = !string.IsNullOrEmpty(b.AssetPath) ? $"{b.AssetPath}/{b.Filename}" : b.Filename!,
                        Path = blobPath,
                        Filename = b.Filename,
                        FullName = blobFullName,
                        FilenameOrigin = null,
                        IsConvertToMp3 = false
                    };

                    return syncBlob;
                }).ToArray();

                foreach (var assetPath in assetPaths)
                {
                    // Matches on the local folder; an empty asset path combines to rootFolder
                    // itself.
                    foreach (var syncBlob in syncBlobs.Where(b => b.Path == Path.Combine(rootFolder, assetPath)))
                    {
                        currentBlobName = syncBlob.BlobName;
                        long fileSize;
                        DateTime blobDate;

                        try
                        {
                            var blobClient = _mediaStorageManager.GetBlobClient("assets", syncBlob.BlobName!);
                            // GetProperties fetches the blob's size and last-modified time without
                            // downloading the content.
                            var response = blobClient.GetProperties();

                            fileSize = response.Value.ContentLength;
                            blobDate = response.Value.LastModified.LocalDateTime;
                        }
                        catch (Exception ex)
                        {
                            _isError = true;
                            Logger.Error(ex, "GetBlobClient()");
                            continue;
                        }

                        // Oversized assets are skipped without a warning or error flag.
                        if (fileSize > _maxFileSize)
                        {
                            continue;
                        }

                        var path = syncBlob.Path!;
                        var fullName = syncBlob.FullName!;
                        var blobName = syncBlob.BlobName;
                        var fileExists = File.Exists(fullName);
                        // For example, a last sync at 10:00:00 and a blob modified at 09:58:20
                        // give 100 seconds. With IntervalAssets 300, that is not above 300, so an
                        // existing file is downloaded again; a blob modified at 09:00:00 gives
                        // 3600 and is skipped. A blob changed after the last sync gives a negative
                        // value and is always fetched, and a null last sync yields exactly
                        // IntervalAssets, which is never greater.
                        var lastSyncInterval = _dateLastSync == null ? IntervalAssets : (int)(_dateLastSync.Value - blobDate).TotalSeconds;

                        if (fileExists && lastSyncInterval > IntervalAssets)
                        {
                            continue;
                        }

                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                            Logger.Info($"Path '{path}' was created.");
                        }

                        Logger.Info($"Downloading blob 'assets/{blobName}'...");
                        byte[] sourceBytes;

                        try
                        {
                            sourceBytes = _mediaStorageManager.GetBlobBytes("assets", blobName!);
                        }
                        catch (Exception ex)
                        {
                            _isError = true;
                            Logger.Error(ex, "GetBlobBytes()");
                            continue;
                        }
                        Logger.Info("Download complete.");

                        // Overwrites any existing copy with the downloaded bytes.
                        File.WriteAllBytes(fullName, sourceBytes);
                        Logger.Info($"File '{fullName}' was added.");
                    }
                }

                // These trees are owned by SyncUserPictures and SyncResidentPictures and are
                // excluded from both cleanups here.
                var excludeRootFolders = new[]
                {
                    Path.Combine(_mediaRoot, "assets", "user"),
                    Path.Combine(_mediaRoot, "assets", "resident")
                };
                // Passed as DeleteFiles' excludeFolders, so the recursive walk never enters those
                // two folders by exact path.
                DeleteFiles(rootFolder, syncBlobs, true, excludeRootFolders, null);

                //Delete any miscellaneous assets files NOT IN the blob collection
                var syncBlobsNoUsers = assetBlobs
                    .Where(b => string.IsNullOrEmpty(b.AssetPath))
                    .Select(b =>
                    {
                        var blobPath = rootFolder;
                        var blobFullName = Path.Combine(blobPath, b.Filename!);

                        return new MediaBlobModel()
                        {
                            BlobName = $"assets/{b.Filename}",
                            Path = rootFolder,
                            Filename = b.Filename,
                            FullName = blobFullName
                        };
                    })
                    .ToArray();
                DeleteFiles(rootFolder, syncBlobsNoUsers, false, null, null);

                //Delete any asset folders NOT IN the blob collection
                var fullFullNames = new Collection<string>
                {
                    rootFolder,
                    Path.Combine(rootFolder, "genie")
                }
                .Union(
                    assetBlobs
                        .GroupBy(b => b.AssetPath!) //Group by asset path.  Takes longer, but has the added benefit of smaller collections in the delete
                        .Select(grp => Path.Combine(rootFolder, grp.FirstOrDefault()?.AssetPath ?? string.Empty))
                        .Where(path => !string.IsNullOrEmpty(path))
                )
                .ToArray();
                // Here the excluded picture folders are matched by substring, so every folder
                // inside them is kept as well.
                DeleteFolders(rootFolder, fullFullNames, excludeRootFolders);
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"SyncMiscAssets() blob: {currentBlobName}");
            }
        }

        private void SyncUserPictures(UserPictureBlob[] userPictures)
        {
            try
            {
                foreach (var userPicture in userPictures)
                {
                    if (userPicture.Filename == null)
                    {
                        userPicture.AltPictureUrl = null;
                    }
                }

                SyncUserPictures(userPictures, _mediaRoot, _mediaStorageManager);

                var rootFolder = Path.Combine(_mediaRoot, "assets", "user");

                //Delete any user images NOT IN the blob collection
                var mediaBlobsToKeep = GetUserPictureBlobsToKeep(userPictures, _mediaRoot);
                // Recursive, so small and large picture files not in the keep list are removed
                // anywhere under the user folder.
                DeleteFiles(rootFolder, mediaBlobsToKeep, true, null, null);

                //Delete any user folders NOT IN the blob collection
                var foldersToKeep = GetUserPictureFoldersToKeep(userPictures, _mediaRoot).ToArray();
                // The user folder itself is in the keep list only when there is at least one
                // picture; with none, DeleteFolders removes it entirely.
                DeleteFolders(rootFolder, foldersToKeep, null);

                //Delete any root user folders NOT IN the blob collection
                var rootFoldersToKeep = GetUserRootFoldersToKeep(userPictures, _mediaRoot).ToArray();
                // Runs last, so a per-user folder emptied by the steps above can be removed.
                DeleteUserRootFolders(rootFolder, rootFoldersToKeep);
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, "SyncUserPictures()");
            }
        }

        /// <summary>
        /// For each picture with a file name, reads the small blob's size and downloads it if
        /// missing; only when it is within the limit does it check and fetch the large one. Failed
        /// property lookups are logged without setting _isError, so a missing picture blob does not
        /// stop the kiosk status reset.
        /// </summary>
        private void SyncUserPictures(IEnumerable<UserPictureBlob> userPictures, string mediaRoot, IMediaStorageManager storageManager)
        {
            string? currentContainerName = null;
            string? currentUserId = null;

            try
            {
                foreach (var userPicture in userPictures.Where(up => up.Filename != null))
                {
                    var rootFolder = Path.Combine(mediaRoot, userPicture.ContainerName!);
                    var pathSmall = Path.Combine(rootFolder, GetUserPicturePath(userPicture.Path));
                    var pathLarge = Path.Combine(rootFolder, GetUserPicturePath(userPicture.PathLarge!));
                    var blobFilename = userPicture.Filename;
                    long fileSize = 0;
                    var hasSize = false;

                    var containerName = userPicture.ContainerName!;
                    currentContainerName = containerName;
                    var blobNameSmall = $"{userPicture.Path}/{blobFilename}";
                    // Holds the small blob name, which the outer catch includes in its log.
                    currentUserId = blobNameSmall;
                    var blobNameLarge = $"{userPicture.PathLarge}/{blobFilename}";

                    try
                    {
                        try
                        {
                            var blobClient = storageManager.GetBlobClient(containerName, blobNameSmall);
                            var response = blobClient.GetProperties();

                            fileSize = response.Value.ContentLength;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "GetBlobClient()");
                            continue;
                        }

                        hasSize = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, $"GetBlobClient() blob: {blobNameSmall}");
                    }

                    if (hasSize)
                    {
                        // When the small picture is too large, the large one is not attempted
                        // either.
                        if (fileSize > _maxFileSize)
                        {
                            Logger.Warn("The blob in container \"" + containerName + "\"" +
                                        $" with name \"{blobNameSmall}\" and size {fileSize / 1000000}MB exceeds the max file size of {_maxFileSize / 1000000}MB bytes and can't be downloaded.");
                        }
                        else
                        {
                            var fullName = Path.Combine(pathSmall, blobFilename);

                            if (!File.Exists(fullName))
                            {
                                // An existing local file is never replaced, even if the blob
                                // changed.
                                ProcessUserPicture(pathSmall, fullName, blobNameSmall, storageManager);
                            }

                            //Process large picture
                            try
                            {
                                var blobClient = storageManager.GetBlobClient(containerName, blobNameLarge);
                                var response = blobClient.GetProperties();

                                fileSize = response.Value.ContentLength;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex, "GetBlobClient()");
                                // Skips only the large picture; the small one has already been
                                // handled.
                                continue;
                            }

                            // A large picture over the limit is skipped without a warning.
                            if (fileSize <= _maxFileSize)
                            {
                                var fullFullName = Path.Combine(pathLarge, blobFilename!);

                                if (!File.Exists(fullFullName))
                                {
                                    ProcessUserPicture(pathLarge, fullFullName, blobNameLarge, storageManager);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"SyncUserPictures() blob: '{currentContainerName}/{currentUserId}'");
            }
        }

        /// <summary>
        /// Resident pictures come from the API as base64 strings in two sizes, not from blob
        /// storage. A resident is fetched only when either local file is missing or the resident
        /// appears in the modified list. Afterwards, files and folders under "assets\resident" that
        /// belong to no listed resident are removed.
        /// </summary>
        private void SyncResidentPictures(int[] residentPictureIds, int[] residentIds, string mediaRoot)
        {
            string? currentResidentId = null;

            try
            {
                foreach (var residentPictureId in residentPictureIds)
                {
                    currentResidentId = residentPictureId.ToString();

                    var residentAssetsRoot = Path.Combine(mediaRoot, "assets", "resident");
                    var residentPicturePath = Path.Combine(residentAssetsRoot, residentPictureId.ToString(), "picture");
                    var residentPictureFullName = Path.Combine(residentPicturePath, "resident.jpg");
                    var residentPictureLargePath = Path.Combine(residentPicturePath, ThumbnailsLargeFolder);
                    // CreateDirectory also creates the parent "picture" folder, so the later
                    // existence checks for both folders normally find them already present.
                    if (!Directory.Exists(residentPictureLargePath))
                    {
                        Directory.CreateDirectory(residentPictureLargePath);
                    }
                    var residentPictureLargeFullName = Path.Combine(residentPictureLargePath, "resident.jpg");
                    // Both sizes must exist on disk for the resident to count as synced.
                    var fileExists = File.Exists(residentPictureFullName) && File.Exists(residentPictureLargeFullName);
                    // A resident listed as modified in the kiosk status is refreshed even when
                    // both files exist.
                    var isUpdate = residentIds.Contains(residentPictureId);

                    if (fileExists && !isUpdate)
                    {
                        continue;
                    }

                    var client = new ResidentsClient(_apiBaseUrl, _accessToken);

                    // "medium" goes to the normal file and "x-large" to the file in the large
                    // folder.
                    var pictureBytes = client.GetPictureBase64(
                        residentPictureId,
                        "medium");
                    var pictureLargeBytes = client.GetPictureBase64(
                        residentPictureId,
                        "x-large");

                    // Both pictures are checked for emptiness before they are written.
                    if (string.IsNullOrEmpty(pictureBytes) || string.IsNullOrEmpty(pictureLargeBytes))
                    {
                        // If either size comes back empty, nothing is written, the existing files
                        // stay, and no error is flagged.
                        continue;
                    }

                    // Invalid base64 makes FromBase64String throw a FormatException, which the
                    // outer catch flags; the remaining residents are then skipped in this pass.
                    var bytes = Convert.FromBase64String(pictureBytes);
                    var bytesLarge = Convert.FromBase64String(pictureLargeBytes);

                    var processType = fileExists ? "updated" : "added";

                    if (!Directory.Exists(residentPicturePath))
                    {
                        Directory.CreateDirectory(residentPicturePath);
                        Logger.Info($"Path '{residentPicturePath}' was created.");
                    }

                    File.WriteAllBytes(residentPictureFullName, bytes);
                    Logger.Info($"File '{residentPictureFullName}' was {processType}.");

                    if (!Directory.Exists(residentPictureLargePath))
                    {
                        Directory.CreateDirectory(residentPictureLargePath);
                        Logger.Info($"Path '{residentPictureLargePath}' was created.");
                    }

                    File.WriteAllBytes(residentPictureLargeFullName, bytesLarge);
                    Logger.Info($"File '{residentPictureLargeFullName}' was {processType}.");
                }

                // Cleanup runs only when the loop finished without an exception.
                var rootFolder = Path.Combine(_mediaRoot, "assets", "resident");

                //Delete any user images NOT IN the blob collection
                var mediaBlobsToKeep = GetResidentPictureBlobsToKeep(residentPictureIds, _mediaRoot);
                DeleteFiles(rootFolder, mediaBlobsToKeep, true, null, null);

                //Delete any user folders NOT IN the blob collection
                var foldersToKeep = GetResidentPictureFoldersToKeep(residentPictureIds, _mediaRoot).ToArray();
                DeleteFolders(rootFolder, foldersToKeep, null);

                //Delete any root user folders NOT IN the blob collection
                var rootFoldersToKeep = GetResidentRootFoldersToKeep(residentPictureIds, _mediaRoot).ToArray();
                DeleteUserRootFolders(rootFolder, rootFoldersToKeep);
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"SyncResidentPictures() residentId: {currentResidentId}");
            }
        }

        private static IEnumerable<string> GetUserRootFoldersToKeep(UserPictureBlob[] userPictures, string mediaRoot)
        {
            if (!userPictures.Any())
            {
                return Array.Empty<string>();
            }

            var rootFoldersToKeep = new Collection<string>();
            var containerName = userPictures.First().ContainerName!;

            foreach (var userPicture in userPictures)
            {
                var userRootFolder = GetUserPicturePath(userPicture.UserId);
                var path = Path.Combine(mediaRoot, containerName, "user", userRootFolder);

                if (Directory.Exists(path) && Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Length > 0)
                {
                    rootFoldersToKeep.Add(path);
                }
            }

            return rootFoldersToKeep;
        }

        /// <summary>
        /// Lists the "user" folder, every existing per-user folder, and the small and large folders
        /// of each picture that has a file name. DeleteFolders deletes any folder not listed that
        /// lies on the way to these, so intermediate folders must appear here too.
        /// </summary>
        private static IEnumerable<string> GetUserPictureFoldersToKeep(UserPictureBlob[] userPictures, string mediaRoot)
        {
            if (!userPictures.Any())
            {
                return Array.Empty<string>();
            }
            var containerName = userPictures.First().ContainerName!;

            var folders = new Collection<string>
                {
                    Path.Combine(mediaRoot, containerName, "user")
                }.Union(
                    userPictures
                        .Where(up => Directory.Exists(Path.Combine(mediaRoot, containerName, "user", GetUserPicturePath(up.UserId))))
                        .Select(up => Path.Combine(mediaRoot, containerName, "user", GetUserPicturePath(up.UserId)))
                );

            var foldersToKeep = folders.Union(userPictures
                .Where(up => up.Filename != null)
                .Select(up => new Collection<string>
                {
                    Path.Combine(mediaRoot, up.ContainerName!, GetUserPicturePath(up.Path)),
                    Path.Combine(mediaRoot, up.ContainerName!, GetUserPicturePath(up.PathLarge!))
                })
                .SelectMany(up => up));

            return foldersToKeep.ToArray();
        }

        /// <summary>
        /// Produces two keep entries per picture with a file name, small and large; DeleteFiles
        /// compares only FullName, so BlobName here is informational.
        /// </summary>
        private static MediaBlobModel[] GetUserPictureBlobsToKeep(IEnumerable<UserPictureBlob> userPictures, string mediaRoot)
        {
            return userPictures
                .Where(up => up.Filename != null)
                .SelectMany(up =>
                {
                    var filename = up.Filename;
                    var rootFolder = Path.Combine(mediaRoot, "assets");
                    var pathSmall = Path.Combine(rootFolder, GetUserPicturePath(up.Path));
                    var pathLarge = Path.Combine(rootFolder, GetUserPicturePath(up.PathLarge!));
                    var fullNameSmall = Path.Combine(pathSmall, filename!);
                    var fullNameLarge = Path.Combine(pathLarge, filename!);

                    return new Collection<MediaBlobModel>
                    {
                        new()
                        {
                            BlobName = up.Path + "/" + up.Filename,
                            Path = pathSmall,
                            Filename = filename,
                            FullName = fullNameSmall
                        },
                        new()
                        {
                            BlobName = up.PathLarge + "/" + up.Filename,
                            Path = pathLarge,
                            Filename = filename,
                            FullName = fullNameLarge
                        }
                    };
                })
                .ToArray();
        }

        /// <summary>
        /// Keeps the resident root and, for each id, the id folder, its "picture" folder and
        /// "picture\large", which is every level SyncResidentPictures writes to.
        /// </summary>
        private static IEnumerable<string> GetResidentPictureFoldersToKeep(int[] residentPictureIds, string mediaRoot)
        {
            if (!residentPictureIds.Any())
            {
                return Array.Empty<string>();
            }

            var residentAssetsRoot = Path.Combine(mediaRoot, "assets", "resident");

            var foldersToKeep = new Collection<string>
                {
                    residentAssetsRoot
                }.Union(residentPictureIds
                    .Select(id => new Collection<string>
                    {
                        Path.Combine(residentAssetsRoot, id.ToString()), 
                        Path.Combine(residentAssetsRoot, id.ToString(), "picture"),
                        Path.Combine(residentAssetsRoot, id.ToString(), "picture", ThumbnailsLargeFolder)
                    })
                    .SelectMany(up => up)
                );

            return foldersToKeep.ToArray();
        }

        /// <summary>
        /// Like the user version: a resident folder is kept only if it exists and contains at least
        /// one file.
        /// </summary>
        private static IEnumerable<string> GetResidentRootFoldersToKeep(int[] residentPictureIds, string mediaRoot)
        {
            if (!residentPictureIds.Any())
            {
                return Array.Empty<string>();
            }

            var rootFoldersToKeep = new Collection<string>();

            foreach (var residentPictureId in residentPictureIds)
            {
                var residentRootFolder = residentPictureId.ToString();
                var path = Path.Combine(mediaRoot, "assets", "resident", residentRootFolder);

                if (Directory.Exists(path) && Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Length > 0)
                {
                    rootFoldersToKeep.Add(path);
                }
            }

            return rootFoldersToKeep;
        }

        /// <summary>
        /// Two keep entries per resident id, matching the two file names SyncResidentPictures
        /// writes.
        /// </summary>
        private static MediaBlobModel[] GetResidentPictureBlobsToKeep(IEnumerable<int> residentPictureIds, string mediaRoot)
        {
            return residentPictureIds
                .SelectMany(id =>
                {
                    var residentRootFolder = Path.Combine(mediaRoot, "assets", "resident");
                    var residentPicturePath = Path.Combine(residentRootFolder, id.ToString(), "picture");
                    var residentPictureLargePath = Path.Combine(residentRootFolder, id.ToString(), "picture", ThumbnailsLargeFolder);
                    var residentPictureFullName = Path.Combine(residentPicturePath, "resident.jpg");
                    var residentPictureLargeFullName = Path.Combine(residentPictureLargePath, "resident.jpg");

                    return new Collection<MediaBlobModel>
                    {
                        new MediaBlobModel
                        {
                            BlobName = $"assets/resident/{id}/picture/resident.jpg",
                            Path = residentPicturePath,
                            Filename = "resident.jpg",
                            FullName = residentPictureFullName
                        },
                        new MediaBlobModel
                        {
                            BlobName = $"assets/resident/{id}/picture/large/resident.jpg",
                            Path = residentPictureLargePath,
                            Filename = "resident.jpg",
                            FullName = residentPictureLargeFullName
                        }
                    };
                })
                .ToArray();
        }

        /// <summary>
        /// Creates the target folder and writes the downloaded picture, always reading from the
        /// "assets" container. A failed download is logged and returns without setting _isError;
        /// only errors in folder creation or writing set the flag.
        /// </summary>
        private void ProcessUserPicture(string path, string fullName, string blobName, IMediaStorageManager storageManager)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    Logger.Info($"Path '{path}' was created.");
                }

                byte[] blobBytes;
                try
                {
                    Logger.Info($"Downloading user picture blob 'assets/{blobName}'...");
                    blobBytes = storageManager.GetBlobBytes("assets", blobName);
                    Logger.Info("Download complete.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "GetBlobBytes()");
                    return;
                }

                if (blobBytes == null)
                {
                    return;
                }

                File.WriteAllBytes(fullName, blobBytes);
                Logger.Info($"File '{fullName}' was added.");
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"ProcessUserPicture() blob: {blobName}");
            }
        }

        /// <summary>
        /// Every thumbnail-enabled blob contributes its "thumbnail" folder, and blobs with
        /// UseLargeThumbnail also contribute "thumbnail\large". For example, container "c1" and
        /// MediaPath "video" with a large thumbnail give "C:\media\c1\video\thumbnail" and
        /// "C:\media\c1\video\thumbnail\large". Exclusion is an exact match on MediaPath.
        /// </summary>
        private static string[] GetAllThumbnailPaths(IEnumerable<MediaBlob> syncBlobs, string mediaRoot, string[] excludeThumbnailPaths)
        {
            var syncBlobsWithThumbnails = syncBlobs
                .Where(b => !excludeThumbnailPaths.Contains(b.MediaPath) && (b.UseThumbnail || b.UseLargeThumbnail))
                .ToArray();

            var fullThumbnailPathsSmall = syncBlobsWithThumbnails
                .Where(b => b.UseLargeThumbnail)
                .Select(b => Path.Combine(mediaRoot, b.ContainerName!, b.MediaPath!, ThumbnailFolder));
            var fullThumbnailPathsLarge = syncBlobsWithThumbnails
                .Where(b => b.UseLargeThumbnail)
                .Select(b => Path.Combine(mediaRoot, b.ContainerName!, b.MediaPath!, ThumbnailFolder, ThumbnailsLargeFolder));
            var fullThumbnailPaths = syncBlobsWithThumbnails
                .Where(b => !b.UseLargeThumbnail)
                .Select(b => Path.Combine(mediaRoot, b.ContainerName!, b.MediaPath!, ThumbnailFolder));

            return fullThumbnailPathsSmall
                .Union(fullThumbnailPathsLarge)
                .Union(fullThumbnailPaths)
                .ToArray();
        }

        /// <summary>
        /// Walks "assets" plus every media container, downloads missing thumbnails as .jpg files
        /// from the thumbnails container, and then removes thumbnails that no blob uses from the
        /// image, video and audio thumbnail folders. A failed download is flagged and the next
        /// thumbnail is tried.
        /// </summary>
        private void SyncThumbnails(IEnumerable<string> containers, IEnumerable<MediaBlob> syncBlobs, string[] excludeThumbnailPaths)
        {
            var syncBlobsWithThumbnails = syncBlobs
                .Where(b => b.UseThumbnail || b.UseLargeThumbnail)
                .ToArray();

            string? currentThumbName = null;

            try
            {
                foreach (var container in (new Collection<string>
                         {
                             "assets"
                         }).Union(containers))
                {
                    var rootFolder = Path.Combine(_mediaRoot, container);
                    var syncBlobsForContainer = syncBlobsWithThumbnails
                        .Where(b => b.ContainerName == container)
                        .Where(b => !excludeThumbnailPaths.Contains(b.MediaPath))
                        .Select(b =>
                        {
                            var blobPath = Path.Combine(rootFolder, b.MediaPath!, ThumbnailFolder);
                            var blobPathLarge = Path.Combine(rootFolder, b.MediaPath!, ThumbnailFolder, ThumbnailsLargeFolder);
                            var blobFileExtension = Path.GetExtension(b.Filename!) ?? string.Empty;
                            // Replaces every occurrence of the extension text with ".jpg"; for
                            // example, "clip.mp4" becomes "clip.jpg".
                            var blobFilename = blobFileExtension != ".jpg" ? b.Filename?.Replace(blobFileExtension, ".jpg") : b.Filename;
                            var blobFullName = Path.Combine(blobPath, blobFilename ?? string.Empty);
                            var blobFullNameLarge = Path.Combine(blobPathLarge, blobFilename ?? string.Empty);

                            var blobName = $"{b.MediaPath}/{b.Filename}";

                            return new ThumbnailModel
                            {
                                BlobName = blobName,
                                Filename = b.Filename,
                                Path = blobPath,
                                PathLarge = blobPathLarge,
                                FullName = blobFullName,
                                FullNameLarge = blobFullNameLarge,
                                UseThumbnail = b.UseThumbnail,
                                UseLargeThumbnail = b.UseLargeThumbnail
                            };
                        }).ToArray();

                    //Download any thumbnails that do not exist
                    foreach (var blob in syncBlobsForContainer)
                    {
                        currentThumbName = blob.BlobName;

                        // For large-thumbnail blobs only the large file is checked, so a missing
                        // small copy is not fetched again while the large one exists.
                        if ((blob.UseLargeThumbnail && File.Exists(blob.FullNameLarge)) ||
                            (!blob.UseLargeThumbnail && File.Exists(blob.FullName)))
                        {
                            continue;
                        }

                        try
                        {
                            // For example, blob "video/clip.mp4" in container "c1" maps to
                            // "c1/video/clip.jpg" in the thumbnails container, and its large
                            // version to "c1/video/large/clip.jpg".
                            var thumbName = Path.ChangeExtension(blob.BlobName, "jpg") ?? string.Empty;
                            var thumbNameOnly = Path.GetFileName(thumbName);

                            if (blob.UseThumbnail && !string.IsNullOrEmpty(thumbNameOnly))
                            {
                                var fullBlobName = $"{container}/{thumbName}";

                                Logger.Info($"Downloading thumbnail blob 'thumbnails/{fullBlobName}'...");
                                var thumbBytes = _mediaStorageManager.GetBlobBytes(ThumbnailsContainer, fullBlobName);
                                Logger.Info("Download complete.");

                                // Removing the file name from the full local name leaves the
                                // folder path, ending in a separator.
                                var blobPath = blob.FullName!.Replace(thumbNameOnly, string.Empty);
                                if (!Directory.Exists(blobPath))
                                {
                                    Directory.CreateDirectory(blobPath);
                                }

                                File.WriteAllBytes(blob.FullName!, thumbBytes);
                            }

                            if (blob.UseLargeThumbnail && !string.IsNullOrEmpty(thumbNameOnly))
                            {
                                var thumbNameLarge = thumbName.Replace(thumbNameOnly, $"large/{thumbNameOnly}");
                                var fullBlobName = $"{container}/{thumbNameLarge}";

                                Logger.Info($"Downloading thumbnail blob 'thumbnails/{fullBlobName}'...");
                                var thumbBytes = _mediaStorageManager.GetBlobBytes(ThumbnailsContainer, fullBlobName);
                                Logger.Info("Download complete.");

                                var blobPath = blob.FullNameLarge!.Replace(thumbNameOnly, string.Empty);
                                if (!Directory.Exists(blobPath))
                                {
                                    Directory.CreateDirectory(blobPath);
                                }

                                File.WriteAllBytes(blob.FullNameLarge!, thumbBytes);
                            }
                        }
                        catch (Exception inner)
                        {
                            _isError = true;
                            Logger.Error(inner, "thumbnailsClient.GetBytes()");
                        }
                    }

                    //Get all current filepaths of the thumbnails
                    var currentfFullThumsPaths = syncBlobsForContainer.Select(t =>
                    {
                        // PathLarge and Path are already absolute, so Path.Combine returns them
                        // unchanged. A blob with UseLargeThumbnail keeps only its large file in
                        // this list.
                        var rootPath = t.UseLargeThumbnail ? Path.Combine(rootFolder, t.PathLarge!) : Path.Combine(rootFolder, t.Path!);
                        var blobFileExtension = Path.GetExtension(t.Filename!) ?? string.Empty;
                        var blobFilename = blobFileExtension != ".jpg" ? t.Filename?.Replace(blobFileExtension, ".jpg") : t.Filename;
                        var fullName = Path.Combine(rootPath, blobFilename ?? string.Empty);

                        return new MediaBlobModel
                        {
                            BlobName = t.BlobName,
                            Path = rootPath,
                            Filename = blobFilename,
                            FullName = fullName
                        };
                    }).ToArray();

                    // Each keep list is filtered by a substring of the blob name, and the deletes
                    // are recursive, so files in "thumbnail\large" are checked too.
                    if (currentfFullThumsPaths.Any())
                    {
                        //Delete any image thumbnails NOT IN the blob collection
                        var mediaBlobsToKeepImage = currentfFullThumsPaths
                            .Where(tb => tb.BlobName.Contains("image/")).ToArray();
                        var thumbPathImage = Path.Combine(rootFolder, "image", ThumbnailFolder);
                        DeleteFiles(thumbPathImage, mediaBlobsToKeepImage, true, null, null);

                        //Delete any video thumbnails NOT IN the blob collection
                        var mediaBlobsToKeepVideo = currentfFullThumsPaths
                            .Where(tb => tb.BlobName.Contains("video/")).ToArray();
                        var thumbPathVideo = Path.Combine(rootFolder, "video", ThumbnailFolder);
                        DeleteFiles(thumbPathVideo, mediaBlobsToKeepVideo, true, null, null);

                        //Delete any audio thumbnails NOT IN the blob collection
                        var mediaBlobsToKeepAudio = currentfFullThumsPaths
                            .Where(tb => tb.BlobName.Contains("audio/")).ToArray();
                        var thumbPathAudio = Path.Combine(rootFolder, "audio", ThumbnailFolder);
                        DeleteFiles(thumbPathAudio, mediaBlobsToKeepAudio, true, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"SyncThumbnails() blob: {currentThumbName}");
            }
        }

        /// <summary>
        /// Walks root depth-first with an explicit stack and deletes every file whose full path
        /// matches no FullName in mediaBlobs, using exact, case-sensitive comparison. Subfolders
        /// are visited only when recursive is true. Paths in excludeFolders are never entered, by
        /// exact match. Files inside any directory whose path contains an excludeRootFolders string
        /// are kept, but that directory's subfolders are still walked. Each failed delete sets
        /// _isError, while directories that cannot be listed are skipped silently.
        /// </summary>
        private void DeleteFiles(string root, MediaBlobModel[] mediaBlobs, bool recursive = false, string[]? excludeFolders = null, string[]? excludeRootFolders = null)
        {
            var fileName = string.Empty;

            excludeFolders ??= Array.Empty<string>();
            excludeRootFolders ??= Array.Empty<string>();

            try
            {
                if (!Directory.Exists(root))
                {
                    return;
                }

                var dirs = new Stack<string>(20);
                dirs.Push(root);

                while (dirs.Count > 0)
                {
                    var currentDir = dirs.Pop();
                    string[] subDirs;
                    try
                    {
                        // Without recursion only the files directly in root are considered.
                        subDirs = recursive ? Directory.GetDirectories(currentDir).Where(d => !excludeFolders.Contains(d)).ToArray() : Array.Empty<string>();
                    }
                    // An UnauthorizedAccessException exception will be thrown if we do not have discovery permission on a folder or file. It may or may not be acceptable
                    // to ignore the exception and continue enumerating the remaining files and folders.
                    catch (UnauthorizedAccessException)
                    {
                        continue;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        continue;
                    }

                    string[] files;
                    try
                    {
                        files = Directory.GetFiles(currentDir).ToArray();
                    }
                    // An UnauthorizedAccessException exception will be thrown if we do not have discovery permission on a folder or file. It may or may not be acceptable
                    // to ignore the exception and continue enumerating the remaining files and folders.
                    catch (UnauthorizedAccessException)
                    {
                        continue;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        continue;
                    }

                    foreach (var file in files)
                    {
                        try
                        {
                            var fileInfo = new FileInfo(file);

                            // FileInfo.FullName gives the absolute path, which is what the keep
                            // entries store.
                            if (mediaBlobs.Any(b => b.FullName == fileInfo.FullName))
                            {
                                continue;
                            }

                            if (excludeRootFolders != null && excludeRootFolders.Any(f => currentDir.IndexOf(f, StringComparison.Ordinal) >= 0))
                            {
                                continue;
                            }

                            // Recorded before the delete so the error log names the file that
                            // failed.
                            fileName = fileInfo.FullName;

                            File.Delete(file);
                            Logger.Info($"File '{fileName}' was removed.");
                        }
                        catch (Exception inner)
                        {
                            _isError = true;
                            Logger.Error(inner, $"File.Delete() file: {fileName}");
                        }
                    }

                    foreach (var subDir in subDirs)
                    {
                        dirs.Push(subDir);
                    }
                }
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"File.Delete() file: {fileName}");
            }
        }

        /// <summary>
        /// Walks from root and deletes, with all its contents, each folder that is neither listed
        /// exactly in subFoldersToKeep nor contains any rootFoldersToKeep string. Kept folders are
        /// descended into; deleted ones are not. Root goes through the same test, so callers must
        /// list it, and an empty keep list removes root itself. The substring test means
        /// "C:\media\assets" also matches "C:\media\assets2". Any exception ends the walk and sets
        /// _isError.
        /// </summary>
        private void DeleteFolders(string root, string[] subFoldersToKeep, string[]? rootFoldersToKeep)
        {
            string? dirName = string.Empty;

            try
            {
                if (!Directory.Exists(root))
                {
                    return;
                }

                var dirs = new Stack<string>(20);
                dirs.Push(root);

                while (dirs.Count > 0)
                {
                    var currentDir = dirs.Pop();

                    string[] subDirs;
                    try
                    {
                        // Listed before the keep test so a kept folder's children can be pushed
                        // below.
                        subDirs = Directory.GetDirectories(currentDir);
                    }
                    // An UnauthorizedAccessException exception will be thrown if we do not have discovery permission on a folder or file. It may or may not be acceptable
                    // to ignore the exception and continue enumerating the remaining files and folders.
                    catch (UnauthorizedAccessException)
                    {
                        continue;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        continue;
                    }

                    var dirInfo = new DirectoryInfo(currentDir);
                    var keepDir = subFoldersToKeep.Contains(currentDir);
                    var keepRootDir = rootFoldersToKeep != null && rootFoldersToKeep.Any(f => currentDir.IndexOf(f, StringComparison.Ordinal) >= 0);

                    if (!keepDir && !keepRootDir)
                    {
                        dirInfo.Delete(true);
                        dirName = currentDir;
                        Logger.Info($"Path '{currentDir}' was removed.");
                    }
                    else
                    {
                        foreach (var subDir in subDirs)
                        {
                            dirs.Push(subDir);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"Directory.Delete() folder: {dirName}");
            }
        }

        /// <summary>
        /// Only removes folders directly under root that are not in the keep list. Directory.Delete
        /// without the recursive flag throws IOException for a non-empty folder; the catch then
        /// flags the error and the remaining folders are skipped.
        /// </summary>
        private void DeleteUserRootFolders(string root, string[] foldersToKeep)
        {
            string? dirName = string.Empty;

            try
            {
                if (!Directory.Exists(root))
                {
                    return;
                }

                var directories = Directory.GetDirectories(root);
                foreach (var dir in directories)
                {
                    if (!foldersToKeep.Contains(dir))
                    {
                        dirName = dir;
                        Directory.Delete(dir);
                        Logger.Info($"User root path '{dir}' was removed.");
                    }
                }
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, $"Directory.Delete() folder: {dirName}");
            }
        }

        /// <summary>
        /// Only the .m4a origin is converted; any other extension returns a message without running
        /// anything.
        /// </summary>
        private static string? ConvertToMp3(MediaBlobModel mediaBlob)
        {
            string? result;

            var originExtension = Path.GetExtension(mediaBlob.FilenameOrigin);

            if (originExtension == ".m4a")
            {
                result = ConvertM4AToMp3(mediaBlob);
            }
            else
            {
                result = $"Audio media type not supported: {originExtension}";
            }

            return result;
        }

        /// <summary>
        /// Runs ffmpeg with the downloaded .m4a as input and FullName, ending in .mp3, as output;
        /// ffmpeg picks the output format from that extension. It waits for the process to exit,
        /// returns its standard output, and deletes the input file whatever the exit code. If the
        /// executable cannot be started, Process.Start throws to the caller, leaving the .m4a on
        /// disk.
        /// </summary>
        private static string? ConvertM4AToMp3(MediaBlobModel mediaBlob)
        {
            string? result;

            var inputPath = Path.Combine(mediaBlob.Path!, mediaBlob.FilenameOrigin!);

            var arguments = $"-i \"{inputPath}\" \"{mediaBlob.FullName}\"";

            using (var p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true; 
                p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FFMPEGFolder, "ffmpeg.exe");
                p.StartInfo.Arguments = arguments;
                
                p.Start();

                p.WaitForExit();

                result = p.StandardOutput.ReadToEnd();
            }

            File.Delete(inputPath);

            return result;
        }

        /// <summary>
        /// Divides by 1000 with integer division, so fractions are dropped: 1,536,000 gives "1MB",
        /// 2,500,000,000 gives "2GB", and 999 gives "999B". Values stop at GB however large they
        /// are.
        /// </summary>
        static string GetFormattedSize(long size)
        {
            string[] sizes = new string[] { "B", "KB", "MB", "GB" };
            int order = 0;
            while (size >= 1000 && order < sizes.Length - 1)
            {
                order++;
                size = size / 1000;
            }

            var result = sizes[order] == "GB" ? string.Format("{0:0.##}{1}", size, sizes[order]) : string.Format("{0:0.#}{1}", size, sizes[order]);

            return result;
        }

        /// <summary>
        /// Reads the cached list only when the cache exists, the kiosk status is unmodified and
        /// UseJsonData is on; otherwise it asks the API and may refresh the cache. The model is
        /// assigned before its checks, so after an error message is thrown the caller still
        /// receives that model, and SyncMedia proceeds if Media is not null; the _isError set here
        /// then blocks the status reset. A SecurityException is logged without setting the flag.
        /// </summary>
        private MediaBlobsModel? GetMediaBlobsModel(bool isModified)
        {
            MediaBlobsModel? model = null;

            try
            {
                // The constructor deletes the cache file, so this branch only sees a file written
                // earlier in the same run.
                if (File.Exists(_pathJsonFile) && !isModified && UseJsonData)
                {
                    using var reader = new StreamReader(_pathJsonFile);
                    var json = reader.ReadToEnd();

                    model = JsonSerializer.Deserialize<MediaBlobsModel>(json,
                        new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true,
                            IncludeFields = true
                        });
                }
                else
                {
                    var client = new GenieSyncClient(_apiBaseUrl, _accessToken);
                    model = client.GetMedia(_kioskId);

                    if (!string.IsNullOrEmpty(model.ErrorMessage))
                    {
                      throw new ApplicationException(model.ErrorMessage);
                    }

                    if (model.Media == null)
                    {
                        throw new ApplicationException("Media collection is null.");
                    }

                    if (UseJsonData)
                    {
                        // The cache is written only after both checks pass, so a failed response
                        // is never cached.
                        File.WriteAllText(_pathJsonFile, JsonSerializer.Serialize(model));
                    }
                }
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.Error(ex);
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex);
            }

            return model;
        }

        /// <summary>
        /// Fetches the asset list from the API. As with the media list, a model whose error message
        /// caused the throw is still returned, and SyncAssets proceeds if Assets is not null; every
        /// failure sets _isError.
        /// </summary>
        private AssetBlobsModel GetAssetBlobsModel()
        {
            AssetBlobsModel assetBlobsModel = null;

            try
            {
                var client = new GenieSyncClient(_apiBaseUrl, _accessToken);
                assetBlobsModel = client.GetAssets();

                if (!string.IsNullOrEmpty(assetBlobsModel.ErrorMessage))
                {
                    throw new ApplicationException(assetBlobsModel.ErrorMessage);
                }

                if (assetBlobsModel.Assets == null)
                {
                    throw new ApplicationException("Asset blobs collection is null.");
                }
            }
            catch (System.Security.SecurityException ex)
            {
                _isError = true;
                Logger.Error(ex, "Security Exception in GetAssetBlobsModel()");
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, "Exception in GetAssetBlobsModel()");
            }

            return assetBlobsModel;
        }

        /// <summary>
        /// Callers pass both blob folder paths and bare user ids through it, so user ids have the
        /// same marker removed.
        /// </summary>
        private static string GetUserPicturePath(string containerPath)
        {
            // Turns a blob-style path into a local relative path and drops the "auth0|" marker.
            // For example, "user/auth0|42/small" becomes "user\42\small" on Windows.
            return containerPath.Replace('/', Path.DirectorySeparatorChar).Replace("auth0|", string.Empty);
        }

        /// <summary>
        /// Not wrapped in a try, so a thrown error reaches SyncMedia's catch. A null severity
        /// compares as not greater than 0 and passes.
        /// </summary>
        private KioskStatus GetKioskStatus()
        {
            var client = new GenieSyncClient(_apiBaseUrl, _accessToken);
            var kioskStatus = client.GetKioskStatus(_kioskId);

            if (kioskStatus.ErrorSeverity > 0)
            {
                throw new ApplicationException(kioskStatus.ErrorMessage);
            }

            return kioskStatus;
        }

        /// <summary>
        /// Called only after an error-free pass. A failure here sets _isError, so the status stays
        /// modified and the next pass runs the full sync again.
        /// </summary>
        private void ResetKioskStatus()
        {
            try
            {
                var client = new GenieSyncClient(_apiBaseUrl, _accessToken);
                var result = client.ResetKioskStatus(_kioskId);

                if (result.ErrorSeverity > 0)
                {
                    throw new ApplicationException(result.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                _isError = true;
                Logger.Error(ex, "ResetKioskStatus()");
            }
        }
    }
}
