using Xamarin.Forms;
using Xunit;

namespace CyroTro.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunShowsTheTutorialThenHomeAndTheNextStartGoesStraightHome()
        {
            var phone = Phone.Start();
            phone.On<TutorialCarouselPage>();

            phone.Tap("Close");
            phone.On<HomeContentPage>();

            var next = Phone.Start(phone.Folder);
            Assert.IsType<HomeContentPage>(next.Page);
            Assert.DoesNotContain("page TutorialCarouselPage", next.Lines);
        }
    }
}
