/*
 * UI tests that drive the app through Phone against the shared backend, covering the Home lists,
 * an artist's page and its contact links, text search, and the map of nearby artists. Each test
 * starts a fresh app with Phone.StartHome or OpenSearch. The lists fill asynchronously, so the
 * tests poll with Phone.Wait until the expected server rows appear before asserting. The map tests
 * pass a position through an environment variable and clear it in a finally block, so other tests
 * run without one.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace CyroTro.Tests
{
    [Collection("app")]
    public class BrowseTests
    {
        /// <summary>
        /// Waits until the overlay is gone, then returns the artists bound to MainListView; an
        /// unset ItemsSource gives an empty array instead of null, so Length and FirstOrDefault
        /// inside waits never throw.
        /// </summary>
        static Artist[] Rows(Phone phone)
        {
            phone.Loaded();
            return phone.Find<ListView>("MainListView").ItemsSource?.Cast<Artist>().ToArray() ?? new Artist[0];
        }

        /// <summary>Starts the app, signs in and opens the search page from Home.</summary>
        static Phone OpenSearch()
        {
            var phone = Phone.StartHome();
            phone.SignIn("giulia.bianchi@example.com", "password1");
            phone.Tap("ButtonFilterCerca");
            phone.On<SearchContentPage>();
            return phone;
        }

        [Fact]
        public void HomeSwitchesBetweenNewestAndTopRatedLists()
        {
            var phone = Phone.StartHome();
            // Polls until the newest-artists list shows Paolo Moretti first, because the rows
            // arrive after the page appears.
            Phone.Wait(() => Rows(phone).FirstOrDefault()?.complete_name == "Paolo Moretti");
            Assert.Equal(Color.FromHex("#6bc1d5"), phone.Find<Label>("LabelNew").TextColor);
            Assert.True(phone.Find<View>("UnderlineNew").IsVisible);
            // Reads the first realized cell and checks its labels in tree order: name, city and a
            // third value "13"; exactly one image in the cell must have a source.
            var cell = (ViewCell)phone.Find<ListView>("MainListView").TemplatedItems[0];
            var texts = Phone.All(cell.View).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Equal(new[] { "Paolo Moretti", "Bergamo", "13" }, texts);
            Assert.Single(Phone.All(cell.View).OfType<Image>(), i => i.Source != null);

            phone.Tap("ButtonFilterTopRated");
            Phone.Wait(() => Rows(phone).FirstOrDefault()?.complete_name == "Chiara Ferri");
            // Parses each cyrotro value as an int and compares the list with a descending-sorted
            // copy, which holds only if the rows are ordered highest first; a non-numeric value
            // makes int.Parse throw.
            var coefficients = Rows(phone).Select(a => int.Parse(a.cyrotro)).ToList();
            Assert.Equal(coefficients.OrderByDescending(c => c), coefficients);
            Assert.True(phone.Find<View>("UnderlineTop").IsVisible);
            Assert.False(phone.Find<View>("UnderlineNew").IsVisible);

            // Switching back to the newest tab must reload that list, with Paolo Moretti first
            // again.
            phone.Tap("ButtonFilterNuoviArtisti");
            Phone.Wait(() => Rows(phone).FirstOrDefault()?.complete_name == "Paolo Moretti");
        }

        [Fact]
        public void ArtistPageShowsTheArtistAndOpensItsContacts()
        {
            var phone = Phone.StartHome();
            // Waits for all ten rows so that index 1 exists in TemplatedItems before it is tapped.
            Phone.Wait(() => Rows(phone).Length == 10);
            phone.TapRow("MainListView", 1);
            var page = phone.On<ArtistContentPage>();
            // The view model sets Artist once its request ends; Loaded then waits for the overlay
            // to clear before the labels are read.
            Phone.Wait(() => ((ArtistViewModel)page.BindingContext).Artist != null);
            phone.Loaded();
            // Row 1 of the newest list is the artist with pk "11".
            Assert.Equal("11", page.pk);
            Assert.Equal("Nadia Villa lavora a Genova dal 2015.Pittura e scultura à la sua ricerca.", phone.Find<Label>("ArtistDescription").Text);
            var labels = Phone.All(page).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToList();
            Assert.Contains("Nadia Villa (1990)", labels);
            Assert.Contains("nadiavilla@example.com", labels);

            // Each tap prints an "open" line to the console, which Phone records; the loop checks
            // them afterwards. The website gains a trailing slash, and the address becomes a maps
            // directions link with the city appended.
            phone.TapText("nadiavilla@example.com");
            phone.TapText("+39 02 555 0111");
            phone.TapText("https://nadiavilla.example.com");
            phone.TapText("https://facebook.example.com/nadiavilla");
            phone.TapText("https://instagram.example.com/nadiavilla");
            phone.TapText("Via Garibaldi 9");
            foreach (var line in new[] { "open mailto:nadiavilla@example.com", "open tel:+39 02 555 0111", "open https://nadiavilla.example.com/",
                "open https://facebook.example.com/nadiavilla", "open https://instagram.example.com/nadiavilla",
                "open http://maps.google.com/?daddr=Via Garibaldi 9,Genova" })
                Assert.Contains(line, phone.Lines);

            // Back on Home, row 0 is the artist with pk "12".
            phone.Tap("LeftBarButton");
            phone.On<HomeContentPage>();
            phone.TapRow("MainListView", 0);
            page = phone.On<ArtistContentPage>();
            Phone.Wait(() => ((ArtistViewModel)page.BindingContext).Artist?.pk == "12");
            phone.Loaded();
            // Collects the visible tappable views other than the back button; Single proves that
            // this artist shows only one contact, its address.
            var contacts = Phone.All(page).OfType<View>().Where(v => v.GestureRecognizers.Count > 0 && v.IsVisible && v != phone.Find<View>("LeftBarButton"));
            Assert.Equal("Via Pignolo 25", Phone.All(contacts.Single()).OfType<Label>().First().Text);
        }

        [Fact]
        public void SearchListsMatchingArtistsAndOpensOne()
        {
            var phone = OpenSearch();
            Assert.False(phone.Find<View>("ContinuaButton").IsVisible);

            // A query with no match still shows the list, but with no rows.
            phone.Type("Cerca", "zzz");
            Phone.Wait(() => phone.Find<ListView>("MainListView").IsVisible);
            Assert.Empty(Rows(phone));

            phone.Type("Cerca", "conti");
            Phone.Wait(() => Rows(phone).Length == 1);
            Assert.Equal("Alessandra Conti", Rows(phone)[0].complete_name);

            // Clearing the text hides the list at once, so no wait is needed.
            phone.Type("Cerca", "");
            Assert.False(phone.Find<ListView>("MainListView").IsVisible);

            phone.Type("Cerca", "ferri");
            Phone.Wait(() => Rows(phone).Length == 1);

            // A search cancels the searches before it, not the page's other requests.
            var detail = NetworkManager.Instance.ArtistDetail("3");
            phone.Type("Cerca", "Ferri");
            Assert.Equal("Chiara Ferri", detail.Result?.complete_name);
            Phone.Wait(() => Rows(phone).Length == 1);
            phone.TapRow("MainListView", 0);
            var page = phone.On<ArtistContentPage>();
            // Tapping the single Ferri row opens the artist with pk "3".
            Assert.Equal("3", page.pk);
        }

        [Fact]
        public void MapShowsNearbyArtistsAndOpensOneFromItsPin()
        {
            // Gives the app the position 45.4642, 9.19; the finally block clears it so later
            // tests, such as the not-supported one, run with no position.
            Environment.SetEnvironmentVariable("CYROTRO_POSITION", "45.4642,9.19");
            try
            {
                var phone = OpenSearch();
                phone.Tap("RightBarButton");
                var map = phone.Find<Map>("MyMap");
                // Three nearby artists are expected as pins; the wait covers the asynchronous
                // load.
                Phone.Wait(() => map.Pins.Count == 3);
                Assert.True(phone.Find<View>("Map").IsVisible);
                Assert.False(phone.Find<View>("List").IsVisible);
                // The right bar label switches glyph when the map is shown and switches back when
                // the list returns.
                Assert.Equal("\uF0CA", phone.Find<Label>("RightBarLabel").Text);
                Assert.Equal(45.4642, map.VisibleRegion.Center.Latitude);
                Assert.Equal(new[] { "Alessandra Conti", "Bruno Galli", "Paolo Moretti" }, map.Pins.Select(p => p.Label));

                // The third pin, Paolo Moretti, opens artist "12" on a marker click.
                map.Pins[2].SendMarkerClick();
                Assert.Equal("12", phone.On<ArtistContentPage>().pk);
                phone.Tap("LeftBarButton");
                phone.On<SearchContentPage>();
                phone.Tap("RightBarButton");
                Assert.True(phone.Find<View>("List").IsVisible);
                Assert.Equal("\uF041", phone.Find<Label>("RightBarLabel").Text);

                // Opened again, the map shows each artist once, at its own position.
                phone.Tap("RightBarButton");
                // After the map is reopened, the same three labels prove that the pins were not
                // added a second time.
                phone.Loaded();
                Assert.Equal(new[] { "Alessandra Conti", "Bruno Galli", "Paolo Moretti" }, map.Pins.Select(p => p.Label));
                Assert.Equal(45.4642, map.Pins[0].Position.Latitude);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYROTRO_POSITION", null);
            }
        }

        [Fact]
        public void MapWithoutAPositionSaysNotSupported()
        {
            var phone = OpenSearch();
            phone.Tap("RightBarButton");
            // Without a position, Saw waits for an alert line holding "Non supportato", and the
            // overlay must be hidden so the page is not left loading.
            phone.Saw("Non supportato");
            Assert.False(phone.Find<View>("Overlay").IsVisible);
        }
    }
}
