/*
 * Media blobs, user picture blobs and resident picture ids, returned together with ErrorBase's
 * error members.
 */
using System.Collections.Generic;

namespace SELDELOR.Genie.ApiClient.Models
{
    public class MediaBlobsModel : ErrorBase
    {
        public IEnumerable<MediaBlob> Media { get; set; }
        public IEnumerable<UserPictureBlob> UserPictures { get; set; }
        public IEnumerable<int> ResidentPictureIds { get; set; }
    }
}
