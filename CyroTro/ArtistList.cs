/*
 * One page of artists with a total count and next and previous page strings.
 */
using System.Collections.Generic;

namespace CyroTro
{
    public class ArtistList
    {
        public int count { get; set; }
        public string next { get; set; }
        public string previous { get; set; }
        public List<Artist> results { get; set; }
    }
}
