using System;
using System.Threading.Tasks;
using Azure.Storage.Blobs;

namespace SELDELOR.Genie.UpdateInstaller.Helpers
{
    /// <summary>
    /// Downloads a blob from the kiosk's storage account to a local file.
    /// </summary>
    public class DownloadHelper
    {
        private readonly string _connectionString;

        public DownloadHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <returns>null on success, otherwise the error text</returns>
        public async Task<string> DownloadBlobAsync(string containerName, string blobName, string localFilePath)
        {
            try
            {
                var blob = new BlobServiceClient(_connectionString).GetBlobContainerClient(containerName).GetBlobClient(blobName);
                await blob.DownloadToAsync(localFilePath).ConfigureAwait(false);
                return null;
            }
            catch (Exception ex)
            {
                return $"Failed to download blob '{containerName}/{blobName}': {ex.Message}";
            }
        }
    }
}
