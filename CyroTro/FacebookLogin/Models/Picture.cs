/*
 * Wraps one Data object holding an image URL and silhouette flag.
 */
namespace FacebookLogin.Models
{
    public class Picture
    {
        public Data Data { get; set; }
    }
}
