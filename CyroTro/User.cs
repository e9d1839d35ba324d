/*
 * Holds user data as plain properties. UserDetail adds read-only display properties: image sources
 * that fall back to the bundled "avatar.png" when no URL is set, and string counters that show "0"
 * when empty.
 */
using Xamarin.Forms;

namespace CyroTro
{
    public class User
    {
        public bool is_artist { get; set; }
        public string object_id { get; set; }
        public string user_id { get; set; }
        public string token { get; set; }

        public string error_txt { get; set; }

        public EvaluationViewModel request { get; set; }
    }


    public class UserDetail
    {
        public string email { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string city { get; set; }
        public string city_pk { get; set; }
        public string region { get; set; }
        public string region_pk { get; set; }
        public string avatar { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
        public string rating { get; set; }
        public bool is_artist { get; set; }

        public string curriculum_vitae { get; set; }
        public string website { get; set; }
        public string facebook_page { get; set; }
        public string instagram_page { get; set; }
        public bool receive_push { get; set; }

        public string cyrotro { get; set; }


        public string artist_avatar { get; set; }

        /// <summary>
        /// Builds the image from avatar each time it is read. A non-null value must be an absolute
        /// URI, because new Uri throws on empty or relative text.
        /// </summary>
        public ImageSource AvatarUriImageSource
        {
            get
            {
                if (avatar != null)
                {
                    return ImageSource.FromUri(new System.Uri(avatar));
                }
                else
                {
                    return ImageSource.FromFile("avatar.png");
                }
            }
        }

        /// <summary>
        /// Returns the raw text unchanged, so "4.5" stays "4.5", while null or "" becomes "0".
        /// </summary>
        public string Rating
        {
            get {
                if (rating != null && rating != "")
                {
                    return rating;
                }
                return "0";
            }
        }

        /// <summary>
        /// Same fallback rule as AvatarUriImageSource, applied to artist_avatar instead of avatar.
        /// </summary>
        public ImageSource ArtistAvatarUriImageSource
        {
            get
            {
                if (artist_avatar != null)
                {
                    return ImageSource.FromUri(new System.Uri(artist_avatar));
                }
                else
                {
                    return ImageSource.FromFile("avatar.png");
                }
            }
        }

        /// <summary>
        /// Same rule as Rating: a null or empty cyrotro is shown as "0".
        /// </summary>
        public string CyroTro
        {
            get
            {
                if (cyrotro != null && cyrotro != "")
                {
                    return cyrotro;
                }
                return "0";
            }
        }
    }
}
