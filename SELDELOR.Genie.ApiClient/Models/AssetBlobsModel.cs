/*
 * A sequence of asset blobs, together with ErrorBase's error members.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class AssetBlobsModel : ErrorBase
    {
        public IEnumerable<AssetBlob> Assets { get; set; }
    }
}
