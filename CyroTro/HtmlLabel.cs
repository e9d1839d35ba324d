/*
 * Label subclass with an empty constructor and no added members.
 */
using Xamarin.Forms;
namespace CyroTro
{
    public class HtmlLabel:Label
    {
        public HtmlLabel()
        {
        }
    }
}
