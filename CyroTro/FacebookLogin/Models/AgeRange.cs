/*
 * Holds only the lower bound of an age range, as Min.
 */
namespace FacebookLogin.Models
{
    public class AgeRange
    {
        public int Min { get; set; }
    }
}
