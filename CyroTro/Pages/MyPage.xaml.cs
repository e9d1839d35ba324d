/*
 * Code-behind for a XAML page that only loads its markup in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro.Pages
{
	public partial class MyPage : ContentPage
	{
		public MyPage()
		{
			InitializeComponent();
		}
	}
}
