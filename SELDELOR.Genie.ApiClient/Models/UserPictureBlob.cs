/*
 * One user's picture blob: the user id, container, normal and large paths, file name and an
 * alternative picture URL.
 */
namespace SELDELOR.Genie.ApiClient.Models
{
    public class UserPictureBlob
    {
        public string UserId { get; set; }
        public string ContainerName { get; set; }
        public string Path { get; set; }
        public string PathLarge { get; set; }
        public string Filename { get; set; }
        public string AltPictureUrl { get; set; }
    }
}
