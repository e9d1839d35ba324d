/* EVALUATION 3 CONTENT PAGE */
/* ========================= */
/*   tapRightButton: Chiude la finestra modale e torna alla home page */
/*   tapNameButton: Apre la pagina per la ricerca del nome dell'artista */
/*   tapContinueButton: Controlla i campi obbligatori e passa alla pagina successiva */
/*   tapUnknownButton: Imposta i campi del profilo di Artista sconosciuto */

using System;
using System.Linq;
using Xamarin.Forms;
using Plugin.Connectivity;
using Xamarin.Essentials;
using System.Collections.ObjectModel;

namespace CyroTro
{
    public partial class Evaluation3ContentPage : ContentPage
    {
        /// <summary>
        /// Tracks whether the unknown-artist option is selected. UnknownButton flips it, and
        /// Nome_TextChanged forces it back to false whenever the entered text differs from the
        /// unknown-artist label.
        /// </summary>
        bool isUnknown = false;
        /// <summary>
        /// Kept as a field so CheckRequiredFields can change its NumberOfTapsRequired: 1 when an
        /// artist is set, 0 when not.
        /// </summary>
        TapGestureRecognizer grContinua;

        private ObservableCollection<ImageHelper> Gallery { get; set; }

        public Evaluation3ContentPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // Binds to the request shared through Global.Instance.currentUser. This page's
            // handlers write Artist_Name and Artist_Pk into the same object, and
            // Evaluation4ContentPage reads it.
            BindingContext = Global.Instance.currentUser.request;

            // TAP BACK BUTTON
            IndietroButton.Clicked += (sender, e) =>
            {
                Navigation.PopAsync();
            };
            // TAP TOP RIGHT BUTTON
            RightBarButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    Navigation.PopModalAsync();
                })
            });
            // TAP NOME ARTISTA
            NomeButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    // Location permission is checked first and only requested when not already
                    // granted. The search page opens only on Granted, and the alert appears for
                    // any other status except Unknown.
                    PermissionStatus statusPosition = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                    if (statusPosition != PermissionStatus.Granted)
                    {
                        statusPosition = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }

                    if (statusPosition == PermissionStatus.Granted)
                    {
                        SearchContentPage artistSearchPage = new SearchContentPage();
                        artistSearchPage.evaluation = true;
                        await this.Navigation.PushAsync(artistSearchPage);
                    }
                    else if (statusPosition != PermissionStatus.Unknown)
                    {
                        await DisplayAlert("Attenzione", "Abilita i permessi di localizzazione per scoprire gli artisti vicino a te.", "OK");
                    }
                })
            });
            // TAP CONTINUA
            grContinua = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // Re-checks the shared request at tap time, so Continue pushes
                    // Evaluation4ContentPage only when Artist_Pk or Artist_Name is non-null,
                    // whatever the recognizer does with a zero tap count.
                    if (!CheckRequiredFields(null, null))
                        return;

                    Navigation.PushAsync(new Evaluation4ContentPage());
                })
            };
            ContinuaButton.GestureRecognizers.Add(grContinua);
            // TAP ARTISTA SCONOSCIUTO
            UnknownButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // Turning the flag on writes the unknown-artist name. Turning it off only
                    // changes the bullet and leaves Artist_Name as last written, so Continue stays
                    // enabled.
                    isUnknown = !isUnknown;
                    SetBullet();
                })
            });

            Nome.TextChanged += Nome_TextChanged;

            // INIT CAROUSEL
            InitCarousel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-evaluates the Continue state each time the page shows, so changes made to the
            // shared request while another page, such as the search page, was on top are
            // reflected.
            CheckRequiredFields(null, null);
        }

        /// <summary>
        /// Applies isUnknown to the request and to UnknownBullet's glyph, then refreshes the
        /// Continue state. When the flag is set, any chosen artist is replaced because Artist_Pk is
        /// cleared.
        /// </summary>
        void SetBullet()
        {
            if (isUnknown)
            {
                Global.Instance.currentUser.request.Artist_Name = "Artista sconosciuto";
                Global.Instance.currentUser.request.Artist_Pk = null;
                UnknownBullet.Text = " \uF192";
            }
            else
            {
                UnknownBullet.Text = " \uF10C";
            }
            CheckRequiredFields(null, null);
        }

        /// <summary>
        /// Example: text that trims to empty nulls the name and key, sets isUnknown to false and
        /// disables Continue. Text equal to the unknown-artist label leaves isUnknown unchanged, so
        /// a selected unknown option survives.
        /// </summary>
        void Nome_TextChanged(object sender, TextChangedEventArgs e)
        {
            string textChanged = "";
            if (e.NewTextValue != null)
                textChanged = e.NewTextValue.Trim();

            if(textChanged == "")
            {
                Global.Instance.currentUser.request.Artist_Name = null;
                Global.Instance.currentUser.request.Artist_Pk = null;
            }

            if(textChanged != "Artista sconosciuto")
            {
                isUnknown = false;
            }

            SetBullet();
            CheckRequiredFields(null, null);
        }

        /// <summary>
        /// Sender and args are unused, and every caller passes null. The result is true when the
        /// request has either an artist key or a name, and the button colour and tap count are set
        /// to match.
        /// </summary>
        private bool CheckRequiredFields(object sender, EventArgs e)
        {
            var req = Global.Instance.currentUser.request;

            if (req.Artist_Pk != null || req.Artist_Name != null)
            {
                grContinua.NumberOfTapsRequired = 1;
                ContinuaButton.BackgroundColor = Color.FromHex("#D9534F");
                return true;
            }
            else
            {
                grContinua.NumberOfTapsRequired = 0;
                ContinuaButton.BackgroundColor = Color.FromHex("#95989a");
                return false;
            }
        }

        /// <summary>
        /// Builds the gallery from up to three request photos in front, back, signature order,
        /// skipping nulls. Each non-null photo is cast to StreamImageSource, so any other
        /// ImageSource type throws InvalidCastException.
        /// </summary>
        void InitCarousel()
        {
            Gallery = new ObservableCollection<ImageHelper> { };
            Carousel.ItemsSource = Gallery;

            if(Global.Instance.currentUser.request.Photo_Front != null)
            {
                ImageHelper front = new ImageHelper((StreamImageSource)Global.Instance.currentUser.request.Photo_Front);
                Gallery.Add(front);
            }
            if (Global.Instance.currentUser.request.Photo_Back != null)
            {
                ImageHelper back = new ImageHelper((StreamImageSource)Global.Instance.currentUser.request.Photo_Back);
                Gallery.Add(back);
            }
            if (Global.Instance.currentUser.request.Photo_Signature != null)
            {
                ImageHelper signature = new ImageHelper((StreamImageSource)Global.Instance.currentUser.request.Photo_Signature);
                Gallery.Add(signature);
            }

            Dot1.IsVisible = false; Dot2.IsVisible = false; Dot3.IsVisible = false;

            // Shows one dot per gallery item. With front and signature only, Count is 2, so Dot1
            // and Dot2 show and Dot3 stays hidden.
            for (int i = 0; i < Gallery.Count(); i++)
            {
                if (i == 0)
                {
                    Dot1.IsVisible = true;
                }
                if (i == 1)
                {
                    Dot2.IsVisible = true;
                }
                if (i == 2)
                {
                    Dot3.IsVisible = true;
                }
            }

            // Dots follow carousel position, not photo kind. In the example above the signature is
            // at position 1 and lights Dot2. All dots are reset first so only one is highlighted.
            Carousel.CurrentItemChanged += (sender, args) =>
            {
                Dot1.Text = "\uF10C"; Dot2.Text = "\uF10C"; Dot3.Text = "\uF10C";

                if (Carousel.Position == 0)
                {
                    Dot1.Text = "\uF192";
                }
                if (Carousel.Position == 1)
                {
                    Dot2.Text = "\uF192";
                }
                if (Carousel.Position == 2)
                {
                    Dot3.Text = "\uF192";
                }
            };
        }

        void RightBarButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
