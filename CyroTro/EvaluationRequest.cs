/*
 * Mirrors the raw fields of Evaluation except certification_txt, rating_to_display and
 * artist_last_update, and types depth_artwork as object rather than string. It has no computed
 * properties, so display formatting such as Dimensioni, avatar or Rating is not available on it.
 */
namespace CyroTro
{
    public class EvaluationRequest
    {
        public string url { get; set; }
        public int pk { get; set; }
        public object photo_front { get; set; }
        public object photo_back { get; set; }
        public object photo_signature { get; set; }
        public string base_artwork { get; set; }
        public string height_artwork { get; set; }
        public object depth_artwork { get; set; }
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
        public bool rating_is_calculated { get; set; }
        public bool plugged { get; set; }
    }
}
