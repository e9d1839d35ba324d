/*
 * Collects registration data, optionally prefilled from a Facebook profile, and sends it as a
 * single signup request with an optional avatar photo and curriculum file. Text edits, the artist
 * and privacy toggles and the file picks all call CheckRequiredFields, which switches the register
 * tap between usable and greyed out. The city is chosen on CityContentPage, which receives this
 * page as its parent; citta is shown and rechecked when this page appears again. On success the
 * Facebook profile is cleared and the page pops back.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Plugin.Media;
using Plugin.FilePicker;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyroTro
{
    public partial class SignUpContentPage : ContentPage
    {
        /// <summary>
        /// Chosen city. It stays null until set, and OnAppearing shows a placeholder while it is
        /// null.
        /// </summary>
        public string citta;
        public bool isArtista;
        public bool privacy;
        /// <summary>
        /// Picked avatar photo, or null when none is chosen. It is passed to Signup as is.
        /// </summary>
        public MediaFile file;
        public Plugin.FilePicker.Abstractions.FileData curriculum;
        /// <summary>
        /// Curriculum bytes wrapped for upload. Curriculum_Clicked builds it; it stays null when no
        /// curriculum is picked.
        /// </summary>
        private ByteArrayContent fileContent;
        /// <summary>
        /// Kept as a field so CheckRequiredFields can change its tap count.
        /// </summary>
        TapGestureRecognizer grRegistrami;

        public SignUpContentPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Going back drops the Facebook profile, so a later visit starts without prefilled
            // names.
            LeftBarButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Global.Instance.facebookProfile = null; Navigation.PopAsync(); }), NumberOfTapsRequired = 1 });
            ArtistaButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { ArtistaButton_Clicked(); }), NumberOfTapsRequired = 1 });
            PrivacyButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { PrivacyButton_Clicked(); }), NumberOfTapsRequired = 1 });
            grRegistrami = new TapGestureRecognizer { Command = new Command(() => { RegistramiButton_Clicked(); }), NumberOfTapsRequired = 1 };
            RegistramiButton.GestureRecognizers.Add(grRegistrami);
            // citta is read again in OnAppearing once the city page returns.
            City.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { var page = new CityContentPage(); page.parent = this; Navigation.PushAsync(page); }), NumberOfTapsRequired = 1 });
            AvatarButton.Clicked += AvatarButton_Clicked;
            Curriculum.Clicked += Curriculum_Clicked;

            Name.TextChanged += CheckRequiredFields;
            Surname.TextChanged += CheckRequiredFields;
            Tel.TextChanged += CheckRequiredFields;
            Email.TextChanged += CheckRequiredFields;
            Password.TextChanged += CheckRequiredFields;
        }

        /// <summary>
        /// Required values are name, surname, phone, email, password, city and accepted privacy.
        /// Address, the artist links, the avatar and the curriculum are optional.
        /// </summary>
        private void CheckRequiredFields(object sender, EventArgs e)
        {
            // The chosen city is read from citta, because City.Text holds the placeholder text when
            // no city is chosen.
            if (!String.IsNullOrEmpty(Name.Text) && !String.IsNullOrEmpty(Surname.Text) && !String.IsNullOrEmpty(Tel.Text) && !String.IsNullOrEmpty(Email.Text) && !String.IsNullOrEmpty(Password.Text) && !String.IsNullOrEmpty(citta) && privacy)
            {
                // One tap runs registration and the button turns red.
                grRegistrami.NumberOfTapsRequired = 1;
                RegistramiButton.BackgroundColor = Color.FromHex("#D9534F");
            }
            else
            {
                // While any required value is missing, the tap count is set to 0 and the button
                // turns grey. For example, with every field filled but privacy unticked, the grey
                // branch is taken.
                grRegistrami.NumberOfTapsRequired = 0;
                RegistramiButton.BackgroundColor = Color.FromHex("#95989a");
            }
        }

        protected override void OnAppearing()
        {
            if (Global.Instance.facebookProfile != null)
            {
                if (Global.Instance.facebookProfile.FirstName != null) { Name.Text = Global.Instance.facebookProfile.FirstName; }
                if (Global.Instance.facebookProfile.LastName != null) { Surname.Text = Global.Instance.facebookProfile.LastName; }
                // The alert is not awaited and reappears on every appearance while a Facebook
                // profile is set, including the return from the city page.
                DisplayAlert("Attenzione", "Completa i tuoi dati", "OK");
            }

            if (citta != null)
            {
                City.Text = citta;
            }
            else
            {
                City.Text = "Seleziona una città >";
            }

            // Rechecks the fields because citta may have changed while the city page was shown.
            CheckRequiredFields(null, null);
        }

        private async void RegistramiButton_Clicked()
        {
            var parameters = new Dictionary<string, object>();
            parameters.Add("user.first_name", Name.Text);
            parameters.Add("user.last_name", Surname.Text);
            parameters.Add("user.email", Email.Text);
            parameters.Add("user.password", Password.Text);
            parameters.Add("city", citta);
            parameters.Add("address", Address.Text);
            parameters.Add("accept_privacy", privacy);
            parameters.Add("phone", Tel.Text);
            parameters.Add("is_artist", isArtista);
            parameters.Add("website", sito.Text);
            parameters.Add("facebook_page", facebook.Text);
            parameters.Add("instagram_page", instagram.Text);
            // Sent only when the signup started from a Facebook login.
            if (Global.Instance.facebookProfile != null) { parameters.Add("facebook_id", Global.Instance.facebookProfile.Id); }
            ActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            Overlay.IsVisible = true;
            User user = await NetworkManager.Instance.Signup(parameters, file, curriculum, fileContent);
            // A null result shows a generic "Errore". A result carrying error_txt shows the
            // server's text, and the page stays open so the user can retry.
            if (user == null || user.error_txt != null)
            {
                if (user != null)
                {
                    if (user.error_txt != null)
                    {
                        await DisplayAlert("Attenzione", user.error_txt, "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Attenzione", "Errore", "OK");
                }
            }
            else
            {
                // Cleared only after success, so a failed attempt keeps the prefilled profile.
                Global.Instance.facebookProfile = null;
                await DisplayAlert("Utente registrato", "Utente registrato correttamente, effettua il login", "OK");
                await Navigation.PopAsync();
            }
            ActivityIndicator.IsVisible = false;
            ActivityIndicator.IsRunning = false;
            Overlay.IsVisible = false;
        }

        private void ArtistaButton_Clicked()
        {
            // The artist detail fields are visible only while the artist option is on.
            isArtista = !isArtista;
            ArtistaDetail.IsVisible = isArtista;
            if (isArtista) { ArtistaDot.Text = " \uF192"; } else { ArtistaDot.Text = " \uF10C"; }     //aggiorno la grafica
            CheckRequiredFields(null, null);
        }
        private void PrivacyButton_Clicked()
        {
            privacy = !privacy;
            if (privacy) { PrivacyDot.Text = " \uF192"; } else { PrivacyDot.Text = " \uF10C"; }      //aggiorno la grafica
            CheckRequiredFields(null, null);
        }

        private async void AvatarButton_Clicked(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Error", "Not supported", "OK");
                return;
            }

            // The local variable shadows the field. A cancelled pick stores null in the field, so
            // no avatar is uploaded.
            MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Medium });
            this.file = file;
            if (this.file == null)
            {
                return;
            }
            ImageSource source = ImageSource.FromStream(() =>
            {
                // The photo stream is opened anew each time the image source is read.
                return this.file.GetStream();
            });
            AvatarImage.Source = source;

            // The button is hidden once a photo is shown.
            AvatarButton.IsVisible = false;

            CheckRequiredFields(null, null);
        }

        private async void Curriculum_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A cancelled pick leaves curriculum null and returns before the required-field
                // check runs.
                curriculum = await CrossFilePicker.Current.PickFile();
                if (curriculum == null)
                    return;

                if (curriculum != null)
                {
                    // The whole file is held in memory as a byte array.
                    fileContent = new ByteArrayContent(curriculum.DataArray);
                    fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data");
                    Curriculum.Text = curriculum.FileName;
                }

            }
            catch (Exception)
            {
                // Any picker or read error ends here with a generic alert. curriculum may already
                // hold the picked file at that point.
                await DisplayAlert("Attenzione", "Errore", "OK");
            }
            CheckRequiredFields(null, null);
        }
    }
}
