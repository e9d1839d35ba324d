/*
 * Image data: a URL and whether the image is a silhouette.
 */
namespace FacebookLogin.Models
{
    public class Data
    {
        public bool IsSilhouette { get; set; }
        public string Url { get; set; }
    }
}
