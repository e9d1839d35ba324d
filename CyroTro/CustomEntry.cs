/*
 * Entry subclass with an empty constructor and no added behavior.
 */
using Xamarin.Forms;

namespace CyroTro
{
    public class CustomEntry:Entry
    {
        public CustomEntry()
        {
        }
    }
}
