using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CyroTro.Tests
{
    /// <summary>
    /// The shared "app" collection makes xUnit run these classes one at a time, as they all drive
    /// the same Application.Current and Global.Instance.
    /// </summary>
    [Collection("app")]
    public class AppraisalTests
    {
        /// <summary>
        /// A view counts as enabled when its only TapGestureRecognizer needs exactly one tap;
        /// Single throws if the view has none or several.
        /// </summary>
        static bool Enabled(Phone phone, string name) =>
            phone.Find<View>(name).GestureRecognizers.OfType<TapGestureRecognizer>().Single().NumberOfTapsRequired == 1;

        /// <summary>Signs in a new account and fills steps 1 and 2: one photo and a 50x70 oil painting.</summary>
        static Phone FillTheWork()
        {
            // The photo picker takes its file from CYROTRO_PHOTO, so the path must be set before
            // Upload1 is tapped; step 1 later checks it comes back as Photo_Front_Name.
            var photo = Path.GetTempFileName();
            File.WriteAllText(photo, "jpeg");
            Environment.SetEnvironmentVariable("CYROTRO_PHOTO", photo);
            var phone = Phone.StartHome();
            phone.SignIn(Phone.NewAccount(), "secret1");

            phone.Tap("Richiedi");
            phone.On<Evaluation1ContentPage>();
            Assert.False(Enabled(phone, "ContinuaButton"));
            phone.Tap("Upload1");
            phone.Saw("sheet Foto: Foto da rullino / Scatta nuova foto");
            // The delete button shows only after the picked photo is loaded, so this waits rather
            // than asserting at once.
            Phone.Wait(() => phone.Find<View>("Upload1Delete").IsVisible);
            Assert.False(phone.Find<View>("Upload1Placeholder").IsVisible);
            Assert.IsType<StreamImageSource>(Global.Instance.currentUser.request.Photo_Front);
            Assert.Equal(photo, Global.Instance.currentUser.request.Photo_Front_Name);
            phone.Tap("ContinuaButton");

            phone.On<Evaluation2ContentPage>();
            Assert.Equal(1, ((CarouselView)phone.Find<View>("Carousel")).ItemsSource.Cast<ImageHelper>().Count());
            Assert.True(phone.Find<View>("Dot1").IsVisible && !phone.Find<View>("Dot2").IsVisible);
            Assert.Equal("tecnica ad olio", phone.Find<Picker>("Tecnica").Items[0]);
            phone.Find<Picker>("Tecnica").SelectedIndex = 0;
            phone.Type("Base", "50");
            // Only digits are kept: "7O0" becomes "70".
            phone.Type("Altezza", "7O0");
            Assert.Equal("70", phone.Find<Entry>("Altezza").Text);
            phone.Find<Picker>("Condizioni").SelectedIndex = 0;
            phone.Find<Picker>("Tipo").SelectedIndex = 0;
            phone.Find<Picker>("Catalogato").SelectedIndex = 1;
            phone.Type("Anno", "1999");
            phone.Tap("SourceGallerie");
            // With every other field set, Continue stays grey until a certification is picked.
            Assert.False(Enabled(phone, "ContinuaButton"));
            phone.Tap("CertificationNessuna");
            Assert.Equal("\uf046", Phone.All(phone.Find<View>("CertificationNessuna")).OfType<Label>().First().Text);
            Assert.True(Enabled(phone, "ContinuaButton"));
            phone.Tap("ContinuaButton");
            phone.On<Evaluation3ContentPage>();
            return phone;
        }

        /// <summary>
        /// Polls the list until it holds exactly one request; each test signs in a fresh account,
        /// so one request is the one just sent.
        /// </summary>
        static EvaluationList Sent(Func<string, System.Threading.Tasks.Task<EvaluationList>> list)
        {
            EvaluationList result = null;
            // The assignment keeps the last response, so the caller reads the same list the
            // condition saw.
            Phone.Wait(() => (result = list(null).Result)?.results.Count == 1);
            return result;
        }

        [Fact]
        public void RequestForAPickedArtistIsSentAndRated()
        {
            var phone = FillTheWork();
            Assert.False(Enabled(phone, "ContinuaButton"));
            phone.Tap("NomeButton");
            phone.On<SearchContentPage>();
            // Continue shows on the search page only when it is opened from the request flow.
            Assert.True(phone.Find<View>("ContinuaButton").IsVisible);
            phone.Type("Cerca", "conti");
            Phone.Wait(() => phone.Find<ListView>("MainListView").ItemsSource?.Cast<Artist>().Count() == 1);
            phone.TapRow("MainListView", 0);
            phone.On<Evaluation3ContentPage>();
            Assert.Equal("Alessandra Conti", phone.Find<Entry>("Nome").Text);
            Assert.True(Enabled(phone, "ContinuaButton"));
            phone.Tap("ContinuaButton");

            phone.On<Evaluation4ContentPage>();
            var summary = Phone.All(phone.Page).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToList();
            foreach (var line in new[] { "Artista: Alessandra Conti", "Dimensioni: 50x70cm", "Tecnica: tecnica ad olio", "Condizioni: ottimo/buono",
                "Tipo: l’opera è unica", "Opera non catalogata", "Anno: 1999" })
                Assert.Contains(line, summary);
            // Tipo index 0 is a unique work, so no print-run line is shown.
            Assert.DoesNotContain(summary, l => l.StartsWith("Tiratura"));
            phone.Tap("ValutaButton");
            phone.On<HomeContentPage>();

            // A picked artist gets a rating at once, while a typed name is queued instead.
            var sent = Sent(NetworkManager.Instance.EvaluationValidated).results[0];
            Assert.Equal("€ 1440", sent.Rating);
            Assert.Equal("Alessandra Conti", sent.artist_name_show);
            Assert.Equal("galleria", sent.source_txt);
            Assert.Equal("nessuna", sent.certification_txt);
            Assert.StartsWith(NetworkManager.HOST, (string)sent.photo_front);
            // Only the front photo was uploaded in step 1.
            Assert.Null(sent.photo_back);
        }

        [Fact]
        public void RequestWithATypedNameIsQueued()
        {
            var phone = FillTheWork();
            phone.Tap("NomeButton");
            phone.On<SearchContentPage>();
            phone.Type("Cerca", "Mario Sconosciuto");
            phone.Tap("ContinuaButton");
            phone.On<Evaluation3ContentPage>();
            Assert.Equal("Mario Sconosciuto", phone.Find<Entry>("Nome").Text);
            phone.Tap("ContinuaButton");
            phone.On<Evaluation4ContentPage>();
            phone.Tap("ValutaButton");
            phone.Saw("Valutazione in corso. Sarà avvisato appena possibile.");
            phone.On<HomeContentPage>();

            var sent = Sent(NetworkManager.Instance.EvaluationQueued).results[0];
            Assert.Equal("Mario Sconosciuto", sent.artist_name_show);
            Assert.Equal("In attesa di valutazione", sent.Rating);
        }

        [Fact]
        public void UnknownArtistAndARefusedSendStayOnTheSummary()
        {
            var phone = FillTheWork();
            phone.Tap("UnknownButton");
            Assert.Equal(" \uF192", phone.Find<Label>("UnknownBullet").Text);
            Assert.Equal("Artista sconosciuto", phone.Find<Entry>("Nome").Text);
            phone.Tap("ContinuaButton");
            phone.On<Evaluation4ContentPage>();
            // An invalid token makes the send fail, and the page must stay on the summary so the
            // request is not lost.
            Global.Instance.currentUser.token = "expired";
            phone.Tap("ValutaButton");
            phone.Saw("alert Attenzione: Errore");
            Assert.IsType<Evaluation4ContentPage>(phone.Page);

            phone.Click("IndietroButton");
            phone.On<Evaluation3ContentPage>();
            phone.Tap("RightBarButton");
            phone.On<HomeContentPage>();
        }

        [Fact]
        public void ContinueStaysGreyWithARequiredFieldMissingAndAPhotoCanBeRemoved()
        {
            var phone = FillTheWork();
            phone.Click("IndietroButton");
            phone.On<Evaluation2ContentPage>();
            // Going back keeps the step 2 values, so Continue is still enabled.
            Assert.True(Enabled(phone, "ContinuaButton"));
            phone.Find<Picker>("Tipo").SelectedIndex = 1;
            Assert.True(phone.Find<View>("Tiratura").IsVisible);
            // Index 4 is a sculpture technique, which brings in the depth field.
            phone.Find<Picker>("Tecnica").SelectedIndex = 4;
            Assert.True(phone.Find<View>("Profondita").IsVisible);
            // With Tiratura and Profondita now shown and empty and the certification tapped again,
            // Continue must turn grey.
            phone.Tap("CertificationNessuna");
            Assert.False(Enabled(phone, "ContinuaButton"));
            Assert.Equal(Color.FromHex("#95989a"), phone.Find<View>("ContinuaButton").BackgroundColor);

            phone.Click("IndietroButton");
            phone.On<Evaluation1ContentPage>();
            // Removing the only photo clears its source, brings back the placeholder and greys
            // Continue again.
            phone.Tap("Upload1Delete");
            Assert.Null(phone.Find<Image>("Upload1Source").Source);
            Assert.True(phone.Find<View>("Upload1Placeholder").IsVisible);
            Assert.False(Enabled(phone, "ContinuaButton"));
        }
    }
}
