/*
 * Checks the start flow: the first run shows the tutorial, a restart goes straight to Home, and
 * Home lists the server's newest artists.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CyroTro.Tests
{
    [Collection("app")]
    public class StartTests
    {
        [Fact]
        public void FirstRunShowsTheTutorialThenHomeAndTheNextStartGoesStraightHome()
        {
            var phone = Phone.Start();
            phone.On<TutorialCarouselPage>();

            phone.Tap("Close");
            phone.On<HomeContentPage>();

            // Restarting with the same folder keeps the saved settings, so the tutorial is
            // skipped; Start clears Lines, so the check sees only this launch.
            var next = Phone.Start(phone.Folder);
            Assert.IsType<HomeContentPage>(next.Page);
            Assert.DoesNotContain("page TutorialCarouselPage", next.Lines);

            // From Home the right bar button opens the tutorial again, and Close returns to Home.
            next.Tap("RightBarButton");
            next.On<TutorialCarouselPage>();
            next.Tap("Close");
            next.On<HomeContentPage>();
        }

        [Fact]
        public void HomeListsTheNewestArtistsOfTheServer()
        {
            var phone = Phone.StartHome();

            var list = phone.Find<ListView>("MainListView");
            // Waits for the ten newest artists, with Paolo Moretti first.
            Phone.Wait(() => list.ItemsSource.Cast<Artist>().Count() == 10);
            Assert.Equal("Paolo Moretti", list.ItemsSource.Cast<Artist>().First().complete_name);
        }
    }
}
