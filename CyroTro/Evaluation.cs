/*
 * Holds one artwork evaluation with its raw fields plus read-only properties that format them for
 * display. avatar chooses which photo to show, Dimensioni builds a size label from the dimension
 * strings, RatingImage and Rating both switch on rating_is_calculated, and Cataloged_Txt
 * lowercases the catalog text. No property changes state, so each is recomputed on every read.
 */
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyroTro
{
    public class Evaluation
    {
        public string url { get; set; }
        public int pk { get; set; }
        public object photo_front { get; set; }
        public object photo_back { get; set; }
        public object photo_signature { get; set; }
        public string base_artwork { get; set; }
        public string height_artwork { get; set; }
        public string depth_artwork { get; set; }
        public bool cataloged { get; set; }
        public int year_artwork { get; set; }
        public object years_death_ago { get; set; }
        public object comment { get; set; }
        public string artist_name_show { get; set; }
        public string status_txt { get; set; }
        public string technique_txt { get; set; }
        public bool is_sculpture { get; set; }
        public string source_txt { get; set; }
        public string condition_txt { get; set; }
        public string type_artwork_txt { get; set; }
        public string cataloged_txt { get; set; }
        public string certification_txt { get; set; }
        public bool rating_is_calculated { get; set; }
        public string rating_to_display { get; set; }
        public bool plugged { get; set; }
        public string artist_last_update { get; set; }
        public string avatar
        {
            get {

                // The order sets the preference: front over back over signature; the chosen value
                // must be a string or the cast throws.
                if (photo_front != null)
                {
                    return (string)photo_front;
                }
                else if (photo_back != null)
                {
                    return (string)photo_back;

                }else if(photo_signature != null)
                {
                    return (string)photo_signature;

                }
                return null;
            }
        }

		
        public string Dimensioni
        {
            get
            {
                // A missing dimension stays 0; a present one is parsed with the invariant culture,
                // so "." is the decimal separator, then truncated toward zero, e.g. "30.7" gives
                // 30; a non-numeric string throws FormatException.
                var baseCm = 0;
                var heightCm = 0;
                var depthCm = 0;
                if (base_artwork != null) { 
                    baseCm = (int)double.Parse(base_artwork, CultureInfo.InvariantCulture);
                }
                if (height_artwork != null)
                {
                    heightCm = (int)double.Parse(height_artwork, CultureInfo.InvariantCulture);
                }
                if (depth_artwork != null)
                {
                    depthCm = (int)double.Parse(depth_artwork, CultureInfo.InvariantCulture);
                }

                // Example: base "50.0", height "70.5" and depth null give "50x70cm"; with depth
                // "3" the result is "50x70x3cm". A missing base or height still prints as 0.
                var misure = $"{baseCm}x{heightCm}";
                if(depth_artwork != null)
                {
                    misure+= $"x{depthCm}";
                }

                misure += "cm";
       
                return misure;
            }
        }
		
        public string RatingImage
        {
            get

            {

                if (rating_is_calculated)
                {
                    return "validated.png";
                }
                return "notvalidated.png";
            }

        }
        public string Rating
        {
            get
            {
                // Until the rating is calculated the status text is shown in its place, matching
                // the notvalidated.png icon.
                if (rating_is_calculated)
                {
                    return rating_to_display;
                    
                }
                return status_txt;
            }
        }
        public string Cataloged_Txt
        {
            get
            {
                // Null or empty yields "" rather than null.
                if (!string.IsNullOrEmpty(cataloged_txt))
                {
                    return cataloged_txt.ToLower();
                }

                return "";
            }
        }

    }
}
