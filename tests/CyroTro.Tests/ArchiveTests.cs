using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using OneSignalSDK.Xamarin;
using OneSignalSDK.Xamarin.Core;
using Xamarin.Forms;
using Xunit;

namespace CyroTro.Tests
{
    [Collection("app")]
    public class ArchiveTests
    {
        /// <summary>Sends a request for the signed-in user, as Evaluation4 does: rated when artistPk names an artist.</summary>
        static void Send(string artistName, string artistPk = null)
        {
            var form = new MultipartFormDataContent();
            foreach (var field in new Dictionary<string, string>
            {
                ["technique"] = "acquerello", ["base_artwork"] = "30", ["height_artwork"] = "40", ["condition"] = "daritoccare",
                ["type_artwork"] = "atiratura", ["printing_number"] = "10_50", ["cataloged"] = "true", ["year_artwork"] = "1980",
                ["artist_name"] = artistName, ["source"] = "privati", ["certification"] = "autentica_artista"
            })
                form.Add(new StringContent(field.Value), field.Key);
            // Without artist_pk the request is queued rather than rated.
            if (artistPk != null)
                form.Add(new StringContent(artistPk), "artist_pk");
            // Two photos, front first: the detail test expects two carousel items with front.jpg
            // first.
            form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "photo_front", "front.jpg");
            form.Add(new ByteArrayContent(new byte[] { 4, 5, 6 }), "photo_signature", "signature.jpg");
            var client = new HttpClient();
            // Uses the signed-in user's token, so the test must sign in before calling Send.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", Global.Instance.currentUser.token);
            // Blocks on the post and throws on a non-success status, so a rejected send fails the
            // test here rather than showing up later as a missing row.
            client.PostAsync(NetworkManager.HOST + "/api/users/requests/send/", form).Result.EnsureSuccessStatusCode();
        }

        static List<Evaluation> Rows(Phone phone)
        {
            // Waits for loading to finish so the list is not read mid-update.
            phone.Loaded();
            return phone.Find<ListView>("MainListView").ItemsSource.Cast<Evaluation>().ToList();
        }

        [Fact]
        public void ArchiveListsQueuedAndRatedRequestsAndPagesOnTheLastRow()
        {
            var phone = Phone.StartHome();
            phone.SignIn(Phone.NewAccount(), "secret1");
            // Eleven queued requests overflow the first page of ten, leaving one for the next
            // page; the rated one shows only under Valutate.
            for (var i = 1; i <= 11; i++)
                Send("Opera " + i);
            Send("Rated", artistPk: "5");

            phone.Tap("Archivio");
            phone.On<ArchiveContentPage>();
            phone.Loaded();
            Assert.True(phone.Find<View>("UnderlineInCorso").IsVisible);
            Assert.Equal(10, Rows(phone).Count);
            // Newest first: "Opera 11" heads the list and "Opera 1" ends it at index 10.
            Assert.Equal("Opera 11", Rows(phone)[0].artist_name_show);
            var cell = (ViewCell)phone.Find<ListView>("MainListView").TemplatedItems[0];
            // Dimensions come from base and height: 30 and 40 give "30x40cm".
            Assert.Equal(new[] { "Opera 11", "30x40cm", "In attesa di valutazione" }, Phone.All(cell.View).OfType<Label>().Select(l => l.Text));

            var list = phone.Find<ListView>("MainListView");
            // The tenth row appearing, the last of page one, loads the next page.
            list.SendCellAppearing(list.TemplatedItems[9]);
            Phone.Wait(() => Rows(phone).Count == 11);
            phone.Loaded();
            // The last row appearing again adds nothing once every request is loaded.
            list.SendCellAppearing(list.TemplatedItems[10]);
            Assert.Equal(11, Rows(phone).Count);
            Assert.Equal("Opera 1", Rows(phone)[10].artist_name_show);

            phone.Tap("ButtonFilterValutate");
            Phone.Wait(() => Rows(phone).Count == 1);
            Assert.True(phone.Find<View>("UnderlineValutate").IsVisible && !phone.Find<View>("UnderlineInCorso").IsVisible);
            Assert.Equal("€ 980", Rows(phone)[0].Rating);
            // Rated requests show validated.png, while unrated ones show notvalidated.png.
            Assert.Equal("validated.png", Rows(phone)[0].RatingImage);

            phone.Tap("RightBarButton");
            phone.On<HomeContentPage>();
        }

        [Fact]
        public void DetailShowsTheRequestWithItsPhotos()
        {
            var phone = Phone.StartHome();
            phone.SignIn(Phone.NewAccount(), "secret1");
            Send("Rated", artistPk: "5");
            phone.Tap("Archivio");
            phone.On<ArchiveContentPage>();
            phone.Tap("ButtonFilterValutate");
            Phone.Wait(() => Rows(phone).Count == 1);
            phone.TapRow("MainListView", 0);

            var page = phone.On<ArchiveDetailContentPage>();
            Phone.Wait(() => ((EvaluationDetailViewModel)page.BindingContext).Evaluation != null);
            phone.Loaded();
            var labels = Phone.All(page).OfType<Label>().Select(l => l.Text).ToList();
            // Stored codes show as text, so "acquerello" becomes "fatto ad acquerello" and
            // "daritoccare" becomes "da ritoccare"; the artist name comes from artist_pk 5, not
            // from the sent name "Rated".
            foreach (var line in new[] { "Elena Marini", "Dimensioni: 30x40cm", "Tecnica: fatto ad acquerello", "Condizioni: da ritoccare",
                "Tipo: l’opera ha una tiratura", "Opera catalogata", "Provenienza: privato", "Certificazione: autentica dell'artista",
                "Anno: 1980", "€ 980" })
                Assert.Contains(line, labels);
            var photos = ((CarouselView)phone.Find<View>("Carousel")).ItemsSource.Cast<ImageHelper>().Select(i => i.url).ToList();
            Assert.Equal(2, photos.Count);
            Assert.EndsWith("/front.jpg", photos[0]);
            // There is one dot per photo: Dot2 shows for two photos and Dot3 does not.
            Assert.True(phone.Find<View>("Dot2").IsVisible && !phone.Find<View>("Dot3").IsVisible);

            phone.Tap("LeftBarButton");
            phone.On<ArchiveContentPage>();
        }

        [Fact]
        public void OpenedNotificationShowsTheRatedRequestsSignedInOrOnceSignedIn()
        {
            var phone = Phone.StartHome();
            phone.SignIn(Phone.NewAccount(), "secret1");
            phone.Tap("LeftBarButton");
            phone.On<SettingsContentPage>();
            phone.Loaded();
            // Opening a notification while signed in goes to the archive on the Valutate filter,
            // with the navigation stack reset to one page.
            OneSignal.Default.NotifyOpened(new NotificationOpenedResult());
            phone.On<ArchiveContentPage>();
            Assert.True(phone.Find<View>("UnderlineValutate").IsVisible);
            Assert.Single(Application.Current.MainPage.Navigation.NavigationStack);

            var email = Phone.NewAccount();
            var next = Phone.StartHome();
            // Before sign-in the notification only sets fromNotification and leaves Home in place.
            OneSignal.Default.NotifyOpened(new NotificationOpenedResult());
            Assert.True(((App)Application.Current).fromNotification);
            Assert.IsType<HomeContentPage>(next.Page);
            // Credentials for the new account are stored before the login page opens; after it,
            // the archive must open on Valutate with fromNotification cleared.
            SecuredDataProvider.Set(new Dictionary<string, string> { ["username"] = email, ["password"] = "secret1" }).Wait();
            next.Tap("SectionLogin");
            next.On<LoginContentPage>();
            next.Tap("LeftBarButton");
            next.On<ArchiveContentPage>();
            Assert.True(next.Find<View>("UnderlineValutate").IsVisible);
            Assert.False(((App)Application.Current).fromNotification);
            Assert.NotNull(Global.Instance.currentUser);
        }
    }
}
