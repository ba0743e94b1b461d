/*
 * One asset's blob path and file name, listed by AssetBlobsModel.
 */
namespace SELDELOR.Genie.ApiClient.Models
{
    public class AssetBlob
    {
        public string AssetPath { get; set; }
        public string Filename { get; set; }
    }
}
