/*
 * Holds one artist record whose snake_case properties look like the fields of a JSON payload, plus
 * read-only properties that format them for display. AvatarUriImageSource loads the avatar URL or
 * falls back to the bundled avatar.png. Rating and FormattedEmail substitute values for missing or
 * hidden data. Description passes the raw description through GetTextFromHtml to turn HTML into
 * plain text.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace CyroTro
{
    public class Artist
    {

        public string pk { get; set; }
        public string rating { get; set; }
        public object avatar { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string complete_name { get; set; }
        public string complete_name_with_dates { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string website { get; set; }
        public string cyrotro { get; set; }
        public object description { get; set; }
        public string city { get; set; }
        public int city_pk { get; set; }
        public string region { get; set; }
        public int region_pk { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }
        public string facebook_page { get; set; }
        public string instagram_page { get; set; }

        public ImageSource AvatarUriImageSource
        {
            get
            {
                if(avatar != null)
                {
                // avatar must hold a string with an absolute URI, or the cast or the Uri
                // constructor throws.
                return ImageSource.FromUri(new Uri((string)avatar));
                }

                return ImageSource.FromFile("avatar.png");
            }
        }
        public string Rating
        {
            get
            {
                if (cyrotro!= null)
                {
                    // The rating shown comes from cyrotro, not from the rating field; null shows
                    // as "0".
                    return cyrotro;
                }

                return "0";
            }
        }
        public string Description
        {
            get
            {
                if (description != null)
                {
                    return GetTextFromHtml(description.ToString());
                }

                return null;
            }
        }
        public string FormattedEmail
        {
            get
            {
                // Any address containing "gallery-mail.example" becomes an empty string so it is
                // not shown, while a null email stays null.
                if (email != null && email.Contains("gallery-mail.example"))
                {
                    return "";
                }

                return email;
            }
        }

        /// <summary>
        /// Decodes a few fixed entities (&amp;nbsp;, the grave-accented vowels) and turns "&lt;br
        /// /&gt;" into a newline, then strips all remaining tags; for example
        /// "&lt;p&gt;Caf&amp;egrave;&lt;br /&gt;Roma&lt;/p&gt;" becomes "Cafè", a newline, then
        /// "Roma".
        /// </summary>
        string GetTextFromHtml(string Text)
        {

            Text = Text.Replace("&nbsp;", " ").Replace("<br />", System.Environment.NewLine).Replace("&agrave;", "à").Replace("&egrave;", "è").Replace("&igrave;", "ì").Replace("&ograve;", "ò").Replace("&ugrave;", "ù");
            if (Text == null)
            {
                return "";
            }

            // The non-greedy pattern removes each tag on its own, so "<b>a</b>" leaves "a"; a
            // greedy one would erase the text between tags too.
            return System.Text.RegularExpressions.Regex.Replace(Text, "<.*?>", string.Empty);

            
        }

    }
}
