/*
 * Shows the tutorial pages. The close control ends a first-run tutorial by saving FIRST_TIME and
 * making the home page the new root. When AlreadyLoaded is set, it only closes the modal tutorial.
 */
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro
{
    public partial class TutorialCarouselPage : CarouselPage
    {
        public bool AlreadyLoaded = false;

        public TutorialCarouselPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            Close.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { if (!AlreadyLoaded) { CrossSettings.Current.AddOrUpdateValue("FIRST_TIME", true); Application.Current.MainPage = new NavigationPage(new HomeContentPage()); } else { Navigation.PopModalAsync(); } }), NumberOfTapsRequired = 1 });
        }
    }
}
