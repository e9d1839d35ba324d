/*
 * Lets the user find artists by name in a list or by location on a map. Typing in Cerca runs
 * ArtistSearch and refreshes the Continua button. Tapping a result either opens the artist page
 * or, in evaluation mode with a signed-in user, writes the artist into
 * Instance.currentUser.request and pops back. The map side asks for location permission, centres
 * on the device and fetches nearby artists. It places one pin per artist, nudging a pin when its
 * position is already taken, and tapping a pin opens that artist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.Geolocator;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using static CyroTro.Global;

namespace CyroTro
{
    public partial class SearchContentPage : ContentPage
    {
        /// <summary>
        /// Set by the caller; it decides whether the Continua button shows and whether a tapped row
        /// picks an artist or opens its page.
        /// </summary>
        public bool evaluation { get; set; }

        /// <summary>
        /// Holds the current search results bound to the list; artists_map holds the last location
        /// results.
        /// </summary>
        private ObservableCollection<Artist> artists;
        private List<Artist> artists_map;

        private TapGestureRecognizer grContinua;
		/// <summary>
		/// One key per placed pin, made from its latitude and longitude text, used to detect two
		/// pins on the same spot.
		/// </summary>
		private List<string> StringLocations = new List<string>();

		/// <summary>
		/// Size in degrees of the box a clashing pin is moved within: each retry shifts latitude
		/// and longitude by 0.01 × (r − 0.5) with r in [0, 1), so by at most 0.005 either way.
		/// </summary>
		private static float COORDINATE_OFFSET = 0.01f;

        public SearchContentPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Navigation.PopAsync();
                }),
                NumberOfTapsRequired = 1
            });

            RightBarButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ToggleMap();
                }),
                NumberOfTapsRequired = 1
            });

            MainListView.ItemTapped += MainListView_ItemTapped;
            // Selection is cleared as soon as it is set, so no row stays highlighted; taps are
            // handled through ItemTapped instead.
            MainListView.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;

            // Submitting from the keyboard runs the same search that each keystroke already
            // starts.
            Cerca.SearchCommand = new Command(() =>
            {
                ArtistSearch();
            });

            // Every keystroke starts a new search; a response for text that has changed since is
            // dropped, so the list always shows the current text's artists.
            Cerca.TextChanged += (sender, e) =>
            {
                ArtistSearch();
                CheckRequiredFields();
            };

            grContinua = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    UseText();
                }),
                NumberOfTapsRequired = 1
            };
            ContinuaButton.GestureRecognizers.Add(grContinua);
        }

        /// <summary>
        /// Same pattern as the login button: Continua gets a tap count of 1 and the red colour only
        /// while Cerca has text, and a count of 0 and grey otherwise.
        /// </summary>
        private void CheckRequiredFields()
        {
            if (!string.IsNullOrEmpty(Cerca.Text))
            {
                grContinua.NumberOfTapsRequired = 1;
                ContinuaButton.BackgroundColor = Color.FromHex("#D9534F");
            }
            else
            {
                grContinua.NumberOfTapsRequired = 0;
                ContinuaButton.BackgroundColor = Color.FromHex("#95989a");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The bottom padding of 100 is applied only while the Continua button is shown.
            if (evaluation)
            {
                ContinuaButton.IsVisible = true;
                List.Padding = new Thickness(0, 0, 0, 100);
            }
            else
            {
                ContinuaButton.IsVisible = false;
                List.Padding = new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Free-text choice: Artist_Pk is cleared, so the request carries only the typed name.
        /// </summary>
        void UseText() 
        {
            Instance.currentUser.request.Artist_Pk = null;
            Instance.currentUser.request.Artist_Name = Cerca.Text;
            Navigation.PopAsync();
        }

        private void MainListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Pick mode needs both evaluation and a signed-in user; otherwise the tap opens the
            // artist page, including in evaluation mode with no user.
            if (evaluation && Instance.currentUser != null)
            {
                Artist artist = (Artist)e.Item;
                Instance.currentUser.request.Artist_Pk = artist.pk;
                Instance.currentUser.request.Artist_Name = artist.complete_name;
                Navigation.PopAsync();
            }
            else
            {
                ArtistContentPage artistContentPage = new ArtistContentPage();
                Artist artist = (Artist)e.Item;
                artistContentPage.pk = artist.pk;
                Navigation.PushAsync(artistContentPage);
            }
        }

        async void ToggleMap()
        {
            // Hiding the map needs no permission; the label text swaps between two glyphs to match
            // the view shown.
            if (Map.IsVisible)
            {
				Map.IsVisible = false;
				List.IsVisible = true;
				RightBarLabel.Text = "\uF041";
            }
            else
            {
                // The permission is requested only when it is not already granted, so a granted
                // permission brings no prompt. An Unknown status closes nothing and shows no
                // alert; other refusals show the alert. In both cases the map stays hidden.
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                if (status == PermissionStatus.Granted)
                {
                    Map.IsVisible = true;
                    List.IsVisible = false;
                    RightBarLabel.Text = "\uF0CA";
                    // Runs on each opening of the map, so the position and pins are fetched again
                    // every time.
                    ArtistGeo();
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await DisplayAlert("Attenzione", "Abilita i permessi di localizzazione per scoprire gli artisti vicino a te.", "OK");
                }
            }
        }

        private async void ArtistSearch()
        {
            // Empty text clears the list and hides the spinner without a network call.
            if (string.IsNullOrEmpty(Cerca.Text))
            {
                MainListView.ItemsSource = null;
                MainListView.IsVisible = false;
                SearchActivityIndicator.IsVisible = false;
                return;
            }

            MainListView.ItemsSource = null;
            MainListView.IsVisible = false;
            SearchActivityIndicator.IsVisible = true;

            // When a stale response returns early the spinner stays on; the newer search started
            // by the later keystroke hides it when it finishes.
            string text = Cerca.Text;
            List<Artist> lstArtists = await NetworkManager.Instance.ArtistSearch(text);
            if (text != Cerca.Text)
                return;
            // On a null result the spinner stops and the list stays hidden.
            if (lstArtists != null)
            {
                artists = new ObservableCollection<Artist>(lstArtists);
                MainListView.ItemsSource = artists;
                MainListView.IsVisible = true;
            }
            SearchActivityIndicator.IsVisible = false;
        }

        private async void ArtistGeo()
        {
			ActivityIndicator.IsVisible = true;
			ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            Position position;
            try
            {
                // Any exception from here to the position step lands in the catch, including a
                // failed or timed-out GetPositionAsync.
                MyMap.IsShowingUser = true;

                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 100;

                var location = await locator.GetPositionAsync(TimeSpan.FromMinutes(1));

                position = new Position(location.Latitude, location.Longitude);
                // The map is centred on the device with a 5-mile radius.
                MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(5)));
            }
            catch (Exception)
            {
                // Any location failure ends the method here, with the overlay hidden.
                ActivityIndicator.IsVisible = false;
                ActivityIndicator.IsRunning = false;
                Overlay.IsVisible = false;
                await DisplayAlert("Attenzione", "Non supportato", "OK");
                return;
            }

            // Artists are looked up around the device position, not the current map view.
            ArtistList al = await NetworkManager.Instance.ArtistGeo(position.Latitude, position.Longitude);
            // When the request returns null, the earlier pins, if any, stay on the map.
            if (al != null)
            {
                artists_map = al.results;
                // Pins and keys from an earlier opening of the map are dropped first.
                MyMap.Pins.Clear();
                StringLocations.Clear();
                foreach (Artist artist in artists_map)
                {
                    var pos = new Position(artist.lat, artist.lng);
					// The key joins the two numbers' text with no separator, so only coordinates
					// with identical text count as the same spot.
					string stringPosition = pos.Latitude.ToString() + pos.Longitude.ToString();

					// Retries until the key is unused. Each shift starts from the last tried
					// position, not the artist's own. For example, an artist at 45.0, 9.0 whose
					// spot is taken, with draws 0.8 and 0.3, moves to 45.003, 8.998.
					while (mapAlreadyHasMarkerForLocation(stringPosition))
					{
						// clone artist overlap 
						System.Random r = new System.Random();
						double newLat = pos.Latitude + COORDINATE_OFFSET * (r.NextDouble() - 0.5);
						double newLon = pos.Longitude + COORDINATE_OFFSET * (r.NextDouble() - 0.5);

						pos = new Position(newLat, newLon);
						stringPosition = pos.Latitude.ToString() + pos.Longitude.ToString();
					}

					// BindingContext carries the Artist, so GetArtistByPin can recover it on
					// click.
					var pin = new Pin()
                    {
                        Type = PinType.Place,
                        Position = pos,
                        Label = artist.complete_name,
                        Address = artist.city,
                        BindingContext = artist
                    };
                    pin.Clicked += Pin_Clicked;
                    MyMap.Pins.Add(pin);
					// The key is recorded after the pin is added, so a later artist at the same
					// spot is nudged away from this one.
					StringLocations.Add(stringPosition);
                }
            }

			ActivityIndicator.IsVisible = false;
			ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

		/// <summary>
		/// Exact string match over the list, checked once per candidate position.
		/// </summary>
		private bool mapAlreadyHasMarkerForLocation(string location)
		{
			return StringLocations.Contains(location);
		}

        private void Pin_Clicked(object sender, EventArgs e)
        {
            var pin = sender as Pin;
            GetArtistByPin(pin);
        }

        /// <summary>
        /// Reads the Artist stored in BindingContext by ArtistGeo and opens its page; unlike a list
        /// tap, this ignores evaluation mode.
        /// </summary>
        private void GetArtistByPin(Pin pin) {
            Artist artist = (Artist)pin.BindingContext;

            ArtistContentPage artistContentPage = new ArtistContentPage();
            artistContentPage.pk = artist.pk;
            Navigation.PushAsync(artistContentPage);
        }
    }
}
