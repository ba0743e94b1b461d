/*
 * Reaches Azure Blob Storage through one connection string supplied at construction. Every public
 * call first builds a container client from that string. It then either returns a client for the
 * named blob or downloads the whole blob into memory.
 */
using System.Linq;
using Azure.Storage.Blobs;
using System.IO;
using SELDELOR.Genie.ApiClient;

namespace SELDELOR.Genie.MediaSync
{
    public class MediaStorageManager : IMediaStorageManager
    {
        private readonly string _connectionString;
        public MediaStorageManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        public BlobClient GetBlobClient(string containerName, string blobName)
        {
            BlobContainerClient container = GetContainerClient(containerName);
            return container.GetBlobClient(blobName);
        }

        public byte[] GetBlobBytes(string containerName, string blobName)
        {
            BlobClient blob = GetContainerClient(containerName).GetBlobClient(blobName);
            var stream = new MemoryStream();
            // The whole blob is read into memory, so memory use grows with blob size, and a
            // missing blob makes the SDK throw.
            blob.DownloadTo(stream);
            return stream.ToArray();
        }

        private BlobContainerClient GetContainerClient(string containerName)
        {
            // A new service client is created on every call and none is cached.
            BlobServiceClient client = new BlobServiceClient(_connectionString);
            return client.GetBlobContainerClient(containerName);
        }
    }
}
