/*
 * Contract for getting an Azure blob client, or a blob's whole content as a byte array.
 */
using Azure.Storage.Blobs;

namespace SELDELOR.Genie.MediaSync
{
    public interface IMediaStorageManager
    {
        BlobClient GetBlobClient(string containerName, string blobName);
        byte[] GetBlobBytes(string containerName, string blobName);
    }
}
