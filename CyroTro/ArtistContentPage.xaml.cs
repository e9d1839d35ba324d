/*
 * Shows an artist's details and opens email, phone, web, social or map links when the matching
 * element is tapped. The caller must set pk and give the page an ArtistViewModel as BindingContext
 * before it appears, because ArtistDetail casts BindingContext and fetches by pk on each
 * appearance. The fetched artist is kept in a field that the tap handlers read to build their
 * links.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro
{
    public partial class ArtistContentPage : ContentPage
    {
        /// <summary>
        /// Key passed to the artist fetch; it stays "0" until the caller sets it.
        /// </summary>
        public string pk = "0";
        Artist artist;
        public ArtistContentPage()
        {
            InitializeComponent();

            Content.IsVisible = false;

            NavigationPage.SetHasNavigationBar(this, false);

            //  Aggiungo la gesture recognizer per il bottone indietro
            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Navigation.PopAsync(); }), NumberOfTapsRequired = 1 });
        }

        private async void ArtistDetail()
        {

            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;

            // This cast needs BindingContext to be an ArtistViewModel set by the caller, since the
            // constructor does not set one.
            ArtistViewModel model = (ArtistViewModel)BindingContext;
            //  Carico il dettaglio dell'artista
            Artist artist = await NetworkManager.Instance.ArtistDetail(pk);
            model.Artist = artist;

            // Stored in the field so the tap handlers can build links from it once loading is
            // done.
            this.artist = model.Artist;

            ArtistDescription.Text = model.Artist.Description;

            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Not awaited, so Content becomes visible as soon as the fetch starts, while the
            // overlay covers it until ArtistDetail finishes.
            ArtistDetail();
            Content.IsVisible = true;


        }

        void TapEmail(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("mailto:" + artist.email));
        }
        void TapTel(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("tel:" + artist.phone));
        }
        void TapWeb(object sender, EventArgs e)
        {
            // A missing or malformed website makes the Uri constructor throw; the exception is
            // caught and ignored, so the tap does nothing.
            try
            {
                Uri uri = new Uri(artist.website);
                if (uri != null)
                {
                    Device.OpenUri(uri);
                }
            }
            catch (Exception)
            {


            }
        }
        void TapFacebook(object sender, EventArgs e)
        {
            try
            {
                Launcher.TryOpenAsync(artist.facebook_page);
            }
            catch (Exception)
            {


            }
        }
        void TapInstagram(object sender, EventArgs e)
        {
            try
            {
                Launcher.TryOpenAsync(artist.instagram_page);
            }
            catch (Exception)
            {


            }
        }

        void TapAddress(object sender, EventArgs e)
        {
            var addressMap = artist.address + "," + artist.city;
            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
            {
                addressMap = "http://maps.apple.com/?daddr=" + addressMap;
            }
            else if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
            {
                addressMap = "http://maps.google.com/?daddr=" + addressMap;
            }

            Device.OpenUri(new Uri(addressMap));

        }
    }

}
